using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace PelsaRex.LibX.Core;

/// <summary>
/// Gets and sets a field.
/// </summary>
public class FieldMemberInfo(FieldInfo field) : IMemberInfo
{
    public void SetValue(object? objValue, object? value) => field.SetValue(objValue, value);

    [return: MaybeNull]
    public T GetValue<T>(object? objValue) => (T)field.GetValue(objValue)!;
}

/// <summary>
/// Gets and sets a property.
/// </summary>
public class PropertyMemberInfo(PropertyInfo property) : IMemberInfo
{
    public void SetValue(object? objValue, object? value) => property.SetValue(objValue, value);

    [return: MaybeNull]
    public T GetValue<T>(object? objValue) => (T)property.GetValue(objValue)!;
}

/// <summary>
/// Gets and sets an indexer at the key given.
/// </summary>
public class IndexerMemberInfo(PropertyInfo indexer, object key) : IMemberInfo
{
    public void SetValue(object? objValue, object? value) => indexer.SetValue(objValue, value, [key]);

    [return: MaybeNull]
    public T GetValue<T>(object? objValue) => (T)indexer.GetValue(objValue, [key])!;
}
