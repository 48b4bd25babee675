/*
 * Collects named values into a property bag and hands it out with Build. Each Add stores a
 * property without refreshing the bag's cached list, so Build does one refresh for all of them.
 * Build returns the same bag every time, and a nested builder passed as a value is built into its
 * own bag first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Common.PropertyBag
{
	public class PropertyBagBuilder : IEnumerable<KeyValuePair<string, object>>
	{
		private CustomMutablePropertyBag _bag = new CustomMutablePropertyBag();

		public PropertyBagBuilder Add(string name, object value)
        {
			if (value is PropertyBagBuilder builder)
			{
				value = builder.Build();
			}

            _bag.CreateProperty(name, value);
			return this;
		}

		public PropertyBagBuilder Add(string name, object value, Type type)
        {
			_bag.CreateProperty(name, value, type);
			return this;
		}

		public MutablePropertyBag Build()
		{
			_bag.CacheProperties();
			return _bag;
		}

		#region enumerable for initializer

		/// <summary>
		/// C# collection initializer syntax needs IEnumerable as well as Add, and this enumerates
		/// the bag's cached properties.
		/// </summary>
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return _bag.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		private class CustomMutablePropertyBag : MutablePropertyBag
		{
			public void CreateProperty(string name, object value)
				=> CreateProperty(name, value, value.SafeGetType());

			public void CreateProperty(string name, object value, Type type)
			{
				var property = new BasicProperty(name, type, value);
				AddPropertyInternal(property);
			}

			/// <summary>
			/// The new modifier hides the protected base method behind a public one, so the outer
			/// builder can trigger the single refresh.
			/// </summary>
			public new void CacheProperties() => base.CacheProperties();
		}
	}
}
