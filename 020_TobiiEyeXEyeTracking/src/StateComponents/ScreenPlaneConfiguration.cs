/*
 * Holds one screen-plane configuration entry as four property bags: machine, screen and tracker
 * dependencies plus the screen-plane geometry. ParseFromPropertyBag checks an incoming bag against
 * the expected layout and throws ScreenPlaneParseException at the first missing field.
 * FromPropertyBag wraps that parse and turns any exception into a false result.
 * ConvertToPropertyBag writes the four bags back under the same keys the parser reads.
 * IsMetaDataEquivalentTo and ToString use only the three dependency bags, never the geometry.
 */
using System;
using System.Text;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
	/// <summary>
	/// Screen plane config
	/// Exceptions are thrown, if this doesn't conform with the schema.
	/// </summary>
	internal class ScreenPlaneConfiguration : IPropertyBagConvertible, IPropertyBagFactory
	{
		
		/// <summary>
		/// ParseFromPropertyBag sets each of the three dependency bags to a deep copy, or to an
		/// empty MutablePropertyBag when its key is absent, so after a parse they are never null.
		/// </summary>
		public IPropertyBag MachineDependent { get; set; }
		public IPropertyBag ScreenDependent { get; set; }
		public IPropertyBag TrackerDependent { get; set; }
		public IPropertyBag ScreenPlane { get; set; }

		/// <summary>
		/// True if dimensions and offsets are only approximate. Entire tracking space is affected.
		/// </summary>
		public bool IsPartial { get; private set; }

		/// <summary>
		/// True if dimensions and offsets are only approximate. Affects this particular screen.
		/// </summary>
		public bool IsTemplate { get; private set; }

		/// <summary>
		/// Same layout as ConvertToPropertyBag, except that the screenPlane entry holds only the
		/// IsPartial and IsTemplate flags and leaves out the geometry.
		/// </summary>
		public IPropertyBag Dependencies => new PropertyBagBuilder()
			.Add("machineDependent", MachineDependent)
			.Add("screenDependent", ScreenDependent)
			.Add("trackerDependent", TrackerDependent)
			.Add("screenPlane", new PropertyBagBuilder()
				.Add("IsPartial", IsPartial)
				.Add("IsTemplate", IsTemplate)
				.Build())
			.Build();

		public IPropertyBag ConvertToPropertyBag()
		{
			return new PropertyBagBuilder()
				.Add(("machineDependent"), MachineDependent)
				.Add(("screenDependent"), ScreenDependent)
				.Add(("trackerDependent"), TrackerDependent)
				.Add(("screenPlane"), ScreenPlane)
				.Build();
		}

		/// <summary>
		/// Any exception from the parse, including a failed cast, becomes a false result.
		/// Properties assigned before the failing check keep their new values.
		/// </summary>
		public bool FromPropertyBag(IPropertyBag propertyBag)
		{
			try
			{
				ParseFromPropertyBag(propertyBag);
				return true;
			}
			catch (Exception)
			{
				// ignored
			}

			return false;
		}

		/// <summary>
		/// Required in every case: the screenPlane bag and ExternalOffsetMm with X, Y and Z as
		/// doubles. The monitor size and InternalOffsetMm are required only when neither flag is
		/// set.
		/// </summary>
		internal void ParseFromPropertyBag(IPropertyBag propertyBag)
		{
			if (!propertyBag.TryGetValue(("screenPlane"), out IPropertyBag screenPlane))
			{
				throw new ScreenPlaneParseException("Missing screenPlane property bag");
			}

			// A missing flag counts as false, so a bag without either flag gets the full geometry
			// check.
			IsPartial = screenPlane.GetValueOrFallback(("IsPartial"), false);
			IsTemplate = screenPlane.GetValueOrFallback(("IsTemplate"), false);
			// A copy is stored, so later changes to the caller's bag do not reach this object.
			ScreenPlane = screenPlane.CreateDeepCopy();

			// A present value that is not an IPropertyBag makes the cast throw.
			MachineDependent = !propertyBag.TryGetProperty("machineDependent", out IProperty machineDependentProperty)
				? new MutablePropertyBag()
				: ((IPropertyBag)machineDependentProperty.Value).CreateDeepCopy();

			ScreenDependent = !propertyBag.TryGetProperty("screenDependent", out IProperty screenDependentProperty)
				? new MutablePropertyBag()
				: ((IPropertyBag)screenDependentProperty.Value).CreateDeepCopy();

			TrackerDependent = !propertyBag.TryGetProperty("trackerDependent", out IProperty trackerDependentProperty)
				? new MutablePropertyBag()
				: ((IPropertyBag)trackerDependentProperty.Value).CreateDeepCopy();

			// A partial or template plane may omit its size and internal offset. For example, with
			// IsTemplate = true and no PhysicalMonitorSizeMm, parsing still succeeds if
			// ExternalOffsetMm is complete.
			if (!IsPartial && !IsTemplate)
			{
				if (!screenPlane.TryGetValue(("PhysicalMonitorSizeMm"), out IPropertyBag psizeBag))
				{
					throw new ScreenPlaneParseException("Missing screenPlane.PhysicalMonitorSizeMm (Size)");
				}
				// The out values are discarded. Each check only confirms that the key is present
				// and readable as a double.
				if (!psizeBag.TryGetValue(("Width"), out double _))
				{
					throw new ScreenPlaneParseException("Missing PhysicalMonitorSizeMm.Width (double)");
				}
				if (!psizeBag.TryGetValue(("Height"), out double _))
				{
					throw new ScreenPlaneParseException("Missing PhysicalMonitorSizeMm.Height (double)");
				}
				if (!screenPlane.TryGetValue(("InternalOffsetMm"), out IPropertyBag intOffsetBag))
				{
					throw new ScreenPlaneParseException("Missing or invalid format for InternalOffsetMm (Vector3)");
				}
				if (!intOffsetBag.TryGetValue(("X"), out double _))
				{
					throw new ScreenPlaneParseException("Missing InternalOffsetMm.X (double)");
				}
				if (!intOffsetBag.TryGetValue(("Y"), out double _))
				{
					throw new ScreenPlaneParseException("Missing InternalOffsetMm.Y (double)");
				}
				if (!intOffsetBag.TryGetValue(("Z"), out double _))
				{
					throw new ScreenPlaneParseException("Missing InternalOffsetMm.Z (double)");
				}
			}
			// This check is not inside the flag test, so even partial and template planes must
			// supply an external offset.
			if (!screenPlane.TryGetValue(("ExternalOffsetMm"), out IPropertyBag transOffsetBag))
			{
				throw new ScreenPlaneParseException("Missing or invalid format for ExternalOffsetMm (Vector3)");
			}
			if (!transOffsetBag.TryGetValue(("X"), out double _))
			{
				throw new ScreenPlaneParseException("Missing ExternalOffsetMm.X (double)");
			}
			if (!transOffsetBag.TryGetValue(("Y"), out double _))
			{
				throw new ScreenPlaneParseException("Missing ExternalOffsetMm.Y (double)");
			}
			if (!transOffsetBag.TryGetValue(("Z"), out double _))
			{
				throw new ScreenPlaneParseException("Missing ExternalOffsetMm.Z (double)");
			}

			MachineDependent = !propertyBag.TryGetProperty("machineDependent", out machineDependentProperty)
				? new MutablePropertyBag()
				: ((IPropertyBag)machineDependentProperty.Value).CreateDeepCopy();

			ScreenDependent = !propertyBag.TryGetProperty("screenDependent", out screenDependentProperty)
				? new MutablePropertyBag()
				: ((IPropertyBag)screenDependentProperty.Value).CreateDeepCopy();

			TrackerDependent = !propertyBag.TryGetProperty("trackerDependent", out trackerDependentProperty)
				? new MutablePropertyBag()
				: ((IPropertyBag)trackerDependentProperty.Value).CreateDeepCopy();
		}


		/// <summary>
		/// Detailed differentiation between two screen plane configs. This is usefull for diff builds and to create a difference define. 
		/// </summary>
		/// <param name="other">Other screen plane</param>
		/// <returns></returns>
		public bool IsMetaDataEquivalentTo(ScreenPlaneConfiguration other)
		{
			// Compares only the dependency bags. Two configs with different geometry or flags can
			// still be equivalent.
			if (other == null)
				return false;

			// meta information needs to be same
			if (!PropertyBagUtils.ComparePropertyBags(MachineDependent, other.MachineDependent, false))
				return false;

			if (!PropertyBagUtils.ComparePropertyBags(ScreenDependent, other.ScreenDependent, false))
				return false;

			return PropertyBagUtils.ComparePropertyBags(TrackerDependent, other.TrackerDependent, false);
		}

		/// <summary>
		/// Writes name[key=value, ...], for example MachineDependent[Model=X, Manufacturer=Y]. An
		/// empty bag gives name[]. The bag must not be null.
		/// </summary>
		private static void AppendPropertyBagInline(StringBuilder sb, string name, IPropertyBag bag)
		{
			sb.Append(name + "[");

			IProperty[] props = bag.GetProperties();

			for (int i = 0; i < props.Length; i++)
			{
				if (i > 0)
				{
					sb.Append(", ");
				}

				IProperty p = props[i];
				// Each value is written with its default string form, so nested bags appear as
				// their ToString text.
				sb.Append(string.Format("{0}={1}", p.Name, p.Value));
			}

			sb.Append("]");
		}

		/// <summary>
		/// Leaves out the ScreenPlane geometry. Only the flags and the three dependency bags are
		/// written.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("ScreenPlaneConfiguration{")
				.Append(string.Format("isPartial={0}, ", IsPartial))
				.Append(string.Format("isTemplate={0}, ", IsTemplate));

			AppendPropertyBagInline(sb, "MachineDependent", MachineDependent);
			sb.Append(", ");
			AppendPropertyBagInline(sb, "ScreenDependent", ScreenDependent);
			sb.Append(", ");
			AppendPropertyBagInline(sb, "TrackerDependent", TrackerDependent);
			sb.Append('}');

			return sb.ToString();
		}
	}
}
