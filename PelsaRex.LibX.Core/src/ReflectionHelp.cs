/*
 * Reflection helpers that read a property name from a lambda, find loaded assemblies by simple
 * name, create instances through non-public constructors, and read, write or raise members by
 * name. GetMemberData, SetMemberData and RaiseEvent all resolve their target through
 * GetMemberInfo, which tries a field, then a property, then a string indexer, and can climb base
 * types. Static members are searched when no object is passed, instance members otherwise.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace PelsaRex.LibX.Core;

public static class ReflectionHelp
{
    /// <summary>
    /// Accepts only a lambda whose body is a plain member access such as () =&gt; item.Count; a
    /// method call, a conversion wrapper or a field access is rejected with an ArgumentException.
    /// </summary>
    public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
    {
        ArgumentNullException.ThrowIfNull(propertyExpression, nameof(propertyExpression));

        if (propertyExpression.Body is not MemberExpression expression)
        {
            throw new ArgumentException(Resources.Strings.PropertySupport_NotMemberAccessExpression_Exception, nameof(propertyExpression));
        }

        PropertyInfo property = expression.Member as PropertyInfo ??
                                throw new ArgumentException(Resources.Strings.PropertySupport_ExpressionNotProperty_Exception, nameof(propertyExpression));

        // A property without a getter yields null here, and the ?? true makes it count as static,
        // so both write-only and static properties are rejected.
        if (property.GetGetMethod(true)?.IsStatic ?? true)
        {
            throw new ArgumentException(Resources.Strings.PropertySupport_StaticExpression_Exception, nameof(propertyExpression));
        }


        return expression.Member.Name;
    }

    public static Assembly? FindAssembly(string weakName)
    {
        foreach (Assembly? assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // Matching ignores case and uses only the simple name, so version and culture are not
            // compared; the first loaded match wins.
            if (string.Compare(weakName, assembly.GetName().Name, true) == 0)
            {
                return assembly;
            }
        }

        return null;
    }


    public static T CreateInstance<T>(object?[]? parameters = null) where T : class
    {
        // The non-public flag lets this reach private and internal constructors; the parameters
        // pick the constructor by their runtime types, and null selects the parameterless one.
        return (T)Activator.CreateInstance(typeof(T), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, parameters,
            null)!;
    }

    public static T CreateInstance<T>(Assembly assembly, string typeName, object?[]? parameters = null) where T : class
    {
        return (T)assembly.CreateInstance(typeName, false, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, parameters, null,
                null)!;
    }


    /// <summary>
    /// The first hit in the order field, property, indexer, base type is returned, so a field hides
    /// a property of the same name.
    /// </summary>
    public static IMemberInfo? GetMemberInfo(Type type, string memberName, BindingFlags binding, MemberScopes scope)
    {
        if (scope.HasFlag(MemberScopes.Field))
        {
            FieldInfo? field = type.GetField(memberName, binding);
            if (field != null)
            {
                return new FieldMemberInfo(field);
            }
        }

        if (scope.HasFlag(MemberScopes.Property))
        {
            PropertyInfo? property = type.GetProperty(memberName, binding);
            if (property != null)
            {
                return new PropertyMemberInfo(property);
            }
        }

        if (scope.HasFlag(MemberScopes.Indexer))
        {
            // The indexer is searched with the default public lookup rather than binding and must
            // take one string; memberName becomes the key passed to it.
            PropertyInfo? indexer = type.GetProperty("Item", null, new[] { memberName.GetType() });
            if (indexer != null)
            {
                return new IndexerMemberInfo(indexer, memberName);
            }
        }

        // Private members declared on a base class are not found through the derived type, so they
        // are reached only when BaseType is in scope; recursion ends at a type with no base.
        if (scope.HasFlag(MemberScopes.BaseType) && type.BaseType != null)
        {
            return GetMemberInfo(type.BaseType, memberName, binding, scope);
        }

        return null;
    }

    public static T GetMemberData<T>(Type type, object? objectValue, string memberName, MemberScopes scope = MemberScopes.Field | MemberScopes.Property)
    {
        // A null objectValue switches the search to static members, so an instance member is then
        // not found and the call throws.
        IMemberInfo? memberInfo = GetMemberInfo(type, memberName, BindingFlags.Public | BindingFlags.NonPublic | (objectValue == null ? BindingFlags.Static : BindingFlags.Instance), scope);

        if (memberInfo != null)
        {
            return memberInfo.GetValue<T>(objectValue);
        }

        throw new ArgumentException($"{type.Name}.{memberName} or {type.Name}[{memberName}] does not exist.");
    }

    public static T GetMemberData<T>(object objectValue, string memberName, MemberScopes scope = MemberScopes.Field | MemberScopes.Property)
    {
        return GetMemberData<T>(objectValue.GetType(), objectValue, memberName, scope);
    }

    public static void RaiseEvent<TEventArgs>(Type type, object source, string eventName, TEventArgs eventArgs) where TEventArgs : EventArgs
    {
        // Handlers are read from the delegate field named after the event, searching base classes
        // too; a null field means no subscribers and nothing is raised.
        MulticastDelegate? eventHandler = GetMemberData<MulticastDelegate?>(type, source, eventName, MemberScopes.Field | MemberScopes.BaseType);
        if (eventHandler != null)
        {
            foreach (Delegate d in eventHandler.GetInvocationList())
            {
                // Each handler is invoked separately with source as the sender; an exception from
                // a handler arrives wrapped in a TargetInvocationException and skips the remaining
                // handlers.
                d.Method.Invoke(d.Target, new object?[] { source, eventArgs });
            }
        }
    }

    public static void RaiseEvent<TEventArgs>(object source, string eventName, TEventArgs eventArgs) where TEventArgs : EventArgs
    {
        RaiseEvent(source.GetType(), source, eventName, eventArgs);
    }

    public static void SetMemberData(Type type, object? objectValue, string memberName, object? value, MemberScopes scope = MemberScopes.Field | MemberScopes.Property)
    {
        IMemberInfo? memberInfo = GetMemberInfo(type, memberName, BindingFlags.Public | BindingFlags.NonPublic | (objectValue == null ? BindingFlags.Static : BindingFlags.Instance), scope);

        if (memberInfo != null)
        {
            memberInfo.SetValue(objectValue, value);
            return;
        }
 

        throw new ArgumentException($"{type.Name}.{memberName} or {type.Name}[{memberName}] does not exist.");
    }

    public static void SetMemberData(object objectValue, string memberName, object? value, MemberScopes scope = MemberScopes.Field | MemberScopes.Property)
    {
        SetMemberData(objectValue.GetType(), objectValue, memberName, value, scope);
    }

    public static bool IsImplement<T, I>()
    {
        string? name = typeof(I).FullName;
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        // Matching by full name means a same-named interface from another assembly also counts; an
        // interface type is not reported as implementing itself, since GetInterfaces lists only
        // its base interfaces.
        return typeof(T).GetInterfaces().Any(i => i.FullName == name);
    }


    /// <summary>
    /// Field | Property is the default scope of the Get and Set helpers; All adds indexers and base
    /// types.
    /// </summary>
    [Flags]
    public enum MemberScopes
    {
        Field = 0x00000001,
        Property = 0x00000002,
        Indexer = 0x00000004,
        BaseType = 0x00000008,
        All = Field | Property | Indexer | BaseType,
    }
}
