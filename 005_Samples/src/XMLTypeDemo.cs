/*
 * Describes the XMLType sample to the Demo base class and supplies the SQL that builds and removes
 * its database objects. CreateSql registers an XML schema, creates a table whose XMLType column is
 * bound to that schema, creates a second table with an unconstrained XMLType column, and fills
 * both. DropSql undoes these steps. The control is built from the same connection after casting it
 * to OracleConnection.
 */
using System.Windows.Forms;
using Devart.Data.Oracle;
using Samples;


namespace Samples
{
  public class XMLTypeDemo : Demo
  {
    #region Fields

    const string descriptionShort = @"This sample demonstrates how to manage XML data in Oracle tables.";
    const string descriptionFull = @"This sample demonstrates how to manage XML data in Oracle tables.";

    #endregion


    #region Constructors

    /// <summary>
    /// Uses the base constructor overload that takes no bitmap resource name.
    /// </summary>
    public XMLTypeDemo() : base("XMLType", descriptionShort, descriptionFull) { }

    #endregion


    #region Methods

    protected override BaseDemoControl CreateDemoControl(System.Data.IDbConnection connection) {
      // A connection that is not an OracleConnection makes this cast throw InvalidCastException.
      return new Samples.XMLType.XMLTypeDemoControl((OracleConnection)connection);
    }

    public override string CreateSql {
      get {
        // Doubled quotes inside this verbatim string become single quotes in the SQL text, and the
        // lone slash line ends the PL/SQL block so the rest runs as separate statements. The
        // schema must be registered before xmlschema_type names it in its XMLSCHEMA clause. The
        // row with id 2 in xml_type holds a document unrelated to the purchase order shape,
        // showing that the unconstrained column takes any well-formed XML.
        return @"declare
doc varchar2(8000) :=
'<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema""
           xmlns:xdb=""http://xmlns.oracle.com/xdb""
           version=""1.0"" xdb:storeVarrayAsTable=""true"">
  <xs:element name=""PurchaseOrder"" type=""PurchaseOrderType"" 
              xdb:defaultTable=""PURCHASEORDER""/>
  <xs:complexType name=""PurchaseOrderType"" xdb:SQLType=""PURCHASEORDER_T"">
    <xs:sequence>
      <xs:element name=""PONum"" type=""xs:decimal""/>

      <xs:element name=""Company"">
        <xs:simpleType>
          <xs:restriction base=""xs:string"">
            <xs:maxLength value=""100""/>
          </xs:restriction>
        </xs:simpleType>
      </xs:element>

      <xs:element name=""Item"" maxOccurs=""1000"">
        <xs:complexType>
          <xs:sequence>
            <xs:element name=""Part"">
              <xs:simpleType>
                <xs:restriction base=""xs:string"">
                  <xs:maxLength value=""1000""/>
                </xs:restriction>
              </xs:simpleType>
            </xs:element>

            <xs:element name=""Price"" type=""xs:float""/>

          </xs:sequence>
        </xs:complexType>
      </xs:element>
    </xs:sequence>
  </xs:complexType>
</xs:schema>';
begin
  dbms_xmlschema.registerSchema('http://www.oracle.com/PO.xsd', doc);
end;
/

CREATE TABLE xmlschema_type (
  ID NUMBER PRIMARY KEY,
  XMLField SYS.XMLType
)
XMLTYPE COLUMN XMLField
  XMLSCHEMA ""http://www.oracle.com/PO.xsd""
  ELEMENT ""PurchaseOrder"";

INSERT INTO xmlschema_type VALUES(
  1,
  XMLTYPE('<PurchaseOrder xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
 xsi:noNamespaceSchemaLocation=""http://www.oracle.com/PO.xsd"">
  <PONum>73</PONum>
  <Company>Oracle Corp</Company>
  <Item>
    <Part>9i Doc Set</Part>
    <Price>130</Price>
  </Item>
  <Item>
    <Part>8i Doc Set</Part>
    <Price>946</Price>
  </Item>
</PurchaseOrder>'
  )
);

COMMIT;

CREATE TABLE xml_type (
  ID NUMBER PRIMARY KEY,
  XMLField XMLTYPE
);

INSERT INTO xml_type VALUES(
  1,
  XMLTYPE('<PurchaseOrder>
  <PONum>73</PONum>
  <Company>Oracle Corp</Company>
  <Item>
    <Part>9i Doc Set</Part>
    <Price>130</Price>
  </Item>
  <Item>
    <Part>8i Doc Set</Part>
    <Price>946</Price>
  </Item>
</PurchaseOrder>'
  )
);

INSERT INTO xml_type VALUES(
  2,
  XMLTYPE(
    '<root>value</root>'
  )
);

COMMIT;";
      }
    }

    public override string DropSql {
      get {
        // Both tables are dropped before the schema is deleted, because xmlschema_type depends on
        // the registered schema. DELETE_CASCADE_FORCE also removes any dependents that remain.
        return @"DROP TABLE xml_type;

DROP TABLE xmlschema_type;

begin
  dbms_xmlschema.deleteSchema('http://www.oracle.com/PO.xsd',dbms_xmlschema.DELETE_CASCADE_FORCE);
end;";
      }
    }

    #endregion

  }

}
