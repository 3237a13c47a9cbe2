/*
 * CodeDom serializers for the designer. Each first hands the value to the serializer registered
 * for the base class of the provider's public type, then rewrites or extends the statements it
 * returns. DbCommandSerializer swaps the type in creation statements. ReferenceSerializer appends
 * assignments for component-valued properties through ChildSerializer objects that subclasses add.
 * Deserialization goes straight to the base serializer.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

namespace Devart.Common.Design
{
  /// <summary>
  /// Serializes a provider's command through the serializer of its base type, and writes its
  /// creation as the provider's public command type (GetSerializedType).
  /// </summary>
  public abstract class DbCommandSerializer : CodeDomSerializer
  {
    protected abstract Type GetSerializedType();

    private CodeDomSerializer BaseSerializer(IDesignerSerializationManager manager)
    {
      return (CodeDomSerializer)manager.GetSerializer(GetSerializedType().BaseType, typeof(CodeDomSerializer));
    }

    public override object Serialize(IDesignerSerializationManager manager, object value)
    {
      object code = BaseSerializer(manager).Serialize(manager, value);
      CodeStatementCollection statements = code as CodeStatementCollection;
      if (statements != null)
        foreach (CodeStatement statement in statements)
        {
          CodeAssignStatement assign = statement as CodeAssignStatement;
          CodeObjectCreateExpression creation = assign == null ? null : assign.Right as CodeObjectCreateExpression;
          // Only assignments whose right side is new T() are changed, where T is exactly the
          // value's runtime class; T becomes GetSerializedType(). Every other statement stays as
          // the base serializer wrote it.
          if (creation != null && creation.CreateType.BaseType == value.GetType().FullName)
            creation.CreateType = new CodeTypeReference(GetSerializedType());
        }
      return code;
    }

    public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
    {
      return BaseSerializer(manager).Deserialize(manager, codeObject);
    }
  }

  /// <summary>
  /// Serializes a component that refers to others: the component through the serializer of its
  /// base type, then each child property (AddChildSerializers fills serializers).
  /// </summary>
  public abstract class ReferenceSerializer : CodeDomSerializer
  {
    /// <summary>
    /// Filled on the first Serialize call and kept for the serializer's lifetime.
    /// </summary>
    protected readonly ArrayList serializers = new ArrayList();

    protected abstract Type GetSerializedType();

    protected abstract void AddChildSerializers();

    private CodeDomSerializer BaseSerializer(IDesignerSerializationManager manager)
    {
      return (CodeDomSerializer)manager.GetSerializer(GetSerializedType().BaseType, typeof(CodeDomSerializer));
    }

    public override object Serialize(IDesignerSerializationManager manager, object value)
    {
      object code = BaseSerializer(manager).Serialize(manager, value);
      CodeStatementCollection statements = code as CodeStatementCollection;
      if (statements == null)
        return code;
      // AddChildSerializers runs only while the list is empty, so a subclass that adds nothing has
      // it called on every Serialize.
      if (serializers.Count == 0)
        AddChildSerializers();
      foreach (ChildSerializer child in serializers)
        child.Serialize(manager, value, statements, Reference);
      return statements;
    }

    public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
    {
      return BaseSerializer(manager).Deserialize(manager, codeObject);
    }

    private CodeExpression Reference(IDesignerSerializationManager manager, object value)
    {
      return SerializeToExpression(manager, value);
    }
  }

  /// <summary>
  /// Writes one property of a serialized component that refers to another component, unless the
  /// component's statements already set it.
  /// </summary>
  public class ChildSerializer
  {
    private readonly PropertyInfo property;

    public ChildSerializer(PropertyInfo property)
    {
      this.property = property;
    }

    public void Serialize(IDesignerSerializationManager manager, object value, CodeStatementCollection statements, Func<IDesignerSerializationManager, object, CodeExpression> reference)
    {
      object child = property.GetValue(value, null);
      // Null values and values that are not components are skipped.
      if (!(child is IComponent))
        return;
      // An existing assignment to a property with the same name, on any target, counts as already
      // written.
      foreach (CodeStatement statement in statements)
      {
        CodeAssignStatement assign = statement as CodeAssignStatement;
        CodePropertyReferenceExpression target = assign == null ? null : assign.Left as CodePropertyReferenceExpression;
        if (target != null && target.PropertyName == property.Name)
          return;
      }
      // When the child cannot be expressed, so the reference is null, nothing is added.
      CodeExpression childReference = reference(manager, child);
      if (childReference != null)
        statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(reference(manager, value), property.Name), childReference));
    }
  }
}
