/*
 * Holds one registered type's node in the availability tree: its parent link, child set,
 * constraints, last computed level, subscribers and whether attribute constraints have been built.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl
{
	internal class AvailabilityItem
	{
		public AvailabilityItem Parent { get; }
		public Type Type { get; set; }
		public IList<IConstraint> Constraints { get; }
		public ConstraintLevel CurrentConstraintLevel { get; set; }
		public HashSet<AvailabilityItem> ChildAvailabilityItems { get; }
		public bool ConstraintAttributesCreated { get; set; }
		public HashSet<Action<ConstraintChangedEventArgs>> Subscribers { get; }

		public AvailabilityItem(Type type, AvailabilityItem parent = null)
		{
			Type = type;
			Parent = parent;
			// Creating an item with a parent is enough to link both directions of the tree.
			parent?.ChildAvailabilityItems.Add(this);
			ChildAvailabilityItems = new HashSet<AvailabilityItem>();
			Constraints = new List<IConstraint>();
			Subscribers = new HashSet<Action<ConstraintChangedEventArgs>>();
		}
	}
}
