/*
 * Reference serializer for OracleAlerter that adds one child serializer, built from the Connection
 * property declared directly on OracleAlerter.
 */
using System;

using Devart.Common;
using Devart.Common.Design;

namespace Devart.Data.Oracle.Design
{
	public class OracleAlerterSerializer : ReferenceSerializer
	{
        protected override Type GetSerializedType()
        {
            return typeof(OracleAlerter);
        }
    	
    	protected override void AddChildSerializers()
    	{
        	// Because of DeclaredOnly, the lookup returns null unless OracleAlerter itself
        	// declares Connection.
        	serializers.Add(new ChildSerializer(GetSerializedType().GetProperty("Connection", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly)));
    	}
	}
}
