/*
 * Holds one tree node for the availability controller: the settings type, its parent and children,
 * its constraints, its cached combined level, its attribute-initialized flag and its per-type
 * callbacks.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;

namespace Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl
{
	internal class AvailabilityItem
	{
		public AvailabilityItem(Type type, AvailabilityItem parent = null)
		{
			Type = type;
			Parent = parent;
			ChildAvailabilityItems = new HashSet<AvailabilityItem>();
			Constraints = new List<IConstraint>();
			Subscribers = new HashSet<Action<ConstraintChangedEventArgs>>();

			// Linking into the parent's children is what lets recursive updates reach this item
			// from the parent's side.
			parent?.ChildAvailabilityItems.Add(this);
		}

		public AvailabilityItem Parent { get; }
		public Type Type { get; set; }
		public IList<IConstraint> Constraints { get; }
		/// <summary>
		/// This is the cached result of the last recomputation; it stays at the enum default until
		/// the first update.
		/// </summary>
		public ConstraintLevel CurrentConstraintLevel { get; set; }
		public HashSet<AvailabilityItem> ChildAvailabilityItems { get; }
		/// <summary>
		/// Set once attribute constraints have been created for this type, which happens at most
		/// once per item.
		/// </summary>
		public bool ConstraintAttributesCreated { get; set; }
		public HashSet<Action<ConstraintChangedEventArgs>> Subscribers { get; }
	}
}
