/*
 * Collects query name/value pairs in insertion order, skipping values equal to a caller-chosen
 * null value; GetParameters returns the live list.
 */
using System.Linq.Expressions;

namespace PelsaRex.LibX.Core;

public class UriQueryParameterBuilder
{
	private readonly List<KeyValuePair<string, string?>> Parameters = [];

	public UriQueryParameterBuilder AddParameter(string name)
	{
		// Null or empty names are dropped; any other name is stored with a null value.
		if (string.IsNullOrEmpty(name))
		{
			return this;
		}

		Parameters.Add(new KeyValuePair<string, string?>(name, null));
		return this;
	}

	public UriQueryParameterBuilder AddParameter<T>(T? value, string name, T? nullValue = default)
	{
		var valueObj = (object?)value;
		var nullValueObj = (object?)nullValue;

		// Both null means there is nothing to add; for example, AddParameter<string>(null, "q")
		// adds nothing.
		if (valueObj is null && nullValueObj is null)
		{
			return this;
		}

		// A value equal to nullValue is skipped, so AddParameter(0, "page") adds nothing because
		// nullValue defaults to 0. AddParameter(null, "q", "x") adds ("q", null). The name is not
		// checked here.
		if (valueObj is not null && valueObj.Equals(nullValue))
		{
			return this;
		}

		Parameters.Add(new KeyValuePair<string, string?>(name, valueObj is not null ? valueObj.ToString() : null));
		return this;
	}


	/// <summary>
	/// Add parameter to uri. Only non-null valid value will be added
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="propertyExpression">Expression like "()=>this.Value"</param>
	/// <param name="nullValue"></param>
	/// <returns></returns>
	/// <exception cref="ArgumentException"/>
	/// <exception cref="InvalidOperationException"/>
	public UriQueryParameterBuilder AddParameter<T>(Expression<Func<T>> propertyExpression, T? nullValue = default)
	{
		// The name comes from the member in the expression, and the value from compiling and
		// invoking it; each call compiles the expression again.
		var name = ReflectionHelp.ExtractPropertyName(propertyExpression);
		var value = propertyExpression.Compile().Invoke();

		return AddParameter(value, name, nullValue);

	}

	public IEnumerable<KeyValuePair<string, string?>> GetParameters()
	{
		// Returns the internal list itself, so pairs added later also appear through an earlier
		// result.
		return this.Parameters;
	}
}
