/*
 * Tracks a tree of settings types, each holding constraints whose levels are OR-combined with the
 * parent's current level, and reports level changes through the ConstraintChanged event and
 * per-type subscriber callbacks. A type must be registered with AddType before AddConstraint or
 * Subscribe will accept it. Constraints declared as attributes on a type are created lazily, the
 * first time that type is queried, subscribed to or reached by a recursive update. Any
 * recomputation first walks up through the ancestors, then updates the item, then walks down
 * through its descendants, so each item always combines a freshly computed parent level. All state
 * lives in the type-keyed item dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl
{
	public class AvailabilityController : DisposableBase, IAvailabilityController
	{
		public event EventHandler<ConstraintChangedEventArgs> ConstraintChanged;

		private readonly IConstraintFactoryManager _constraintFactoryManager;

		/// <summary>
		/// One item per registered type; the items carry the parent and child links that form the
		/// tree.
		/// </summary>
		private readonly Dictionary<Type, AvailabilityItem> _availabilityItems = new Dictionary<Type, AvailabilityItem>();

		public AvailabilityController(IConstraintFactoryManager constraintFactoryManager)
		{
			_constraintFactoryManager = constraintFactoryManager;
		}

		/// <summary>
		/// A type that is already present is left untouched, so calling this again with a different
		/// parent does not re-parent it.
		/// </summary>
		public void AddType(Type type, Type parentType = null)
		{
			if (_availabilityItems.ContainsKey(type))
			{
				return;
			}

			AvailabilityItem parent = null;
			if (parentType != null)
			{
				// Registers a missing parent first, as a root with no parent of its own. For
				// example, AddType(B, A) with A absent creates A without a parent, then B under A.
				AddType(parentType);
				parent = _availabilityItems[parentType];
			}

			var availabilityItem = new AvailabilityItem(type, parent);

			_availabilityItems[type] = availabilityItem;
		}

		public void AddConstraint(Type type, IConstraint constraint)
		{
			// The dictionary indexer throws KeyNotFoundException for a type that AddType never
			// registered.
			var availabilityItem = _availabilityItems[type];

			AddConstraint(availabilityItem, constraint);

			// Before the item is initialized, nothing is recomputed here; the new constraint is
			// simply counted on the first query.
			if (availabilityItem.ConstraintAttributesCreated)
			{
				UpdateConstraintLevelRecursively(availabilityItem);
			}
		}

		public ConstraintLevel? GetConstraintLevel(Type type)
		{
			if (!_availabilityItems.ContainsKey(type))
			{
				return null;
			}
			// Reading through GetInitializedAvailabilityItem forces attribute constraints and the
			// level to be computed on first access.
			return GetInitializedAvailabilityItem(type).CurrentConstraintLevel;
		}

		public IEnumerable<IConstraint> GetConstraints(Type type)
		{
			if (!_availabilityItems.ContainsKey(type))
			{
				return new List<IConstraint>();
			}

			var availabilityItem = GetInitializedAvailabilityItem(type);

			// Returns the type's own constraints first, then those of each ancestor in turn,
			// nearest first.
			var resultConstraints = availabilityItem.Constraints.ToList();

			// Add constraints from 2nd level ugly recursion
			if (availabilityItem.Parent == null)
			{
				return resultConstraints;
			}
			var parentConstraints = GetConstraints(availabilityItem.Parent.Type);
			if (parentConstraints != null)
			{
				resultConstraints.AddRange(parentConstraints);
			}

			return resultConstraints;
		}

		public void Subscribe(Type type, Action<ConstraintChangedEventArgs> constraintLevelChangedAction)
		{
			this.LogInfo("Availability Controller: subscribe IN");
			try
			{
				if (!_availabilityItems.ContainsKey(type))
				{
					throw new KeyNotFoundException("This type is not monitored by controller. Consider using Add method prior subscribing.");
				}
				GetInitializedAvailabilityItem(type).Subscribers.Add(constraintLevelChangedAction);
			}
			finally
			{
				this.LogInfo("Availability Controller: subscribe OUT");
			}
		}

		public void Unsubscribe(Type type, Action<ConstraintChangedEventArgs> constraintLevelChangedAction)
		{
			if (!_availabilityItems.ContainsKey(type))
			{
				return;
			}

			GetInitializedAvailabilityItem(type).Subscribers.Remove(constraintLevelChangedAction);
		}

		private AvailabilityItem GetInitializedAvailabilityItem(Type type)
		{
			if (!_availabilityItems.ContainsKey(type))
			{
				return null;
			}

			var availabilityItem = _availabilityItems[type];
	
			// The first access runs a full update over the item's ancestors and descendants, which
			// also creates their attribute constraints.
			if (!availabilityItem.ConstraintAttributesCreated)
			{
				UpdateConstraintLevelRecursively(availabilityItem);
			}

			return availabilityItem;
		}

		private void AddConstraint(AvailabilityItem availabilityItem, IConstraint constraint)
		{
			availabilityItem.Constraints.Add(constraint);

			// Permanent constraints are only stored; no handlers are attached to them.
			if (!constraint.IsPermanent)
			{
				// A level change recomputes this item's whole chain of ancestors and its subtree.
				constraint.ConstraintLevelChanged += (sender, args) => UpdateConstraintLevelRecursively(availabilityItem);

				var justification = constraint as IJustificationChanged;
				if (justification != null)
				{
					// A justification change only re-raises notifications with the current level;
					// nothing is recomputed.
					justification.JustificationChanged += (sender, args) => NotifyConstraintChanged(availabilityItem);
				}
			}
		}

		private void UpdateConstraintLevelRecursively(AvailabilityItem availabilityItem, HashSet<AvailabilityItem> updatedItems = null)
		{
			// Once the controller is disposed, constraint events that still fire no longer update
			// anything or notify subscribers.
			if (IsDisposed)
				return;

			if (updatedItems == null)
			{
				updatedItems = new HashSet<AvailabilityItem>();
			}
			// The visited set keeps each item to a single update per pass, even though parents and
			// children call into each other.
			if (updatedItems.Contains(availabilityItem))
			{
				return;
			}
			updatedItems.Add(availabilityItem);
			if (availabilityItem.Parent != null)
			{
				UpdateConstraintLevelRecursively(availabilityItem.Parent, updatedItems);
			}
			UpdateConstraintLevel(availabilityItem);

			foreach (var childAvailabilityItem in availabilityItem.ChildAvailabilityItems)
			{
				UpdateConstraintLevelRecursively(childAvailabilityItem, updatedItems);
			}
		}

		private void UpdateConstraintLevel(AvailabilityItem availabilityItem)
		{
			if (!availabilityItem.ConstraintAttributesCreated)
			{
				CreateConstraintsFromAttributes(availabilityItem);
			}

			// Seeding the list with 0 means an item with no constraints and no parent gets level
			// 0, and Aggregate never sees an empty list. For example, an own Hidden constraint
			// combined with a Disabled parent gives Hidden | Disabled.
			var constraints = new List<ConstraintLevel> {(ConstraintLevel) 0};
			constraints.AddRange(availabilityItem.Constraints.Select(t => t.ConstraintLevel));
			if (availabilityItem.Parent != null)
			{
				constraints.Add(availabilityItem.Parent.CurrentConstraintLevel);
			}

			var result = constraints.Aggregate((a, b) => a | b);

			var oldConstraintLevel = availabilityItem.CurrentConstraintLevel;

			availabilityItem.CurrentConstraintLevel = result;

			// Notifications fire only when the combined level actually differs from the stored
			// one.
			if (result != oldConstraintLevel)
			{
				NotifyConstraintChanged(availabilityItem);
			}
		}

		private void CreateConstraintsFromAttributes(AvailabilityItem availabilityItem)
		{
			if (availabilityItem.ConstraintAttributesCreated)
			{
				return;
			}
			// The flag is set before any constraints are added, so recursion that reaches this
			// item again returns immediately.
			availabilityItem.ConstraintAttributesCreated = true;

			// Each attribute is turned into a constraint by the factory manager. AddConstraint
			// then attaches change handlers to each non-permanent one.
			foreach (var constraint in availabilityItem.Type.GetConstraintAttributes().Select(t => _constraintFactoryManager.GetConstraint(t)).ToList())
			{
				AddConstraint(availabilityItem, constraint);
			}

			if (availabilityItem.Parent != null && !availabilityItem.Parent.ConstraintAttributesCreated)
			{
				CreateConstraintsFromAttributes(availabilityItem.Parent);
			}
		}

		private void NotifyConstraintChanged(AvailabilityItem availabilityItem)
		{
			var args = new ConstraintChangedEventArgs(availabilityItem.Type, availabilityItem.CurrentConstraintLevel);
			// The controller-wide event is raised first, then every callback subscribed to this
			// type.
			ConstraintChanged?.Invoke(this, args);
			availabilityItem.Subscribers.ForEach(t => t.Invoke(args));
		}
	}
}
