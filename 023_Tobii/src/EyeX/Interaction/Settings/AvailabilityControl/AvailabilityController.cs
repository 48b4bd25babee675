/*
 * Tracks an availability level for each registered settings type, with items keyed by Type and
 * linked into a parent-child tree. An item's level is the bitwise OR of Enabled, its own
 * constraints' levels and its parent's level, so a parent's restrictions reach every descendant.
 * Items initialize lazily: the first query, subscription or unsubscription builds constraints from
 * the type's attributes and computes levels. After that, a change in a non-permanent constraint
 * recomputes the tree. Each item whose level changes raises ConstraintChanged, then calls its own
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Settings.Structure;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl
{
	public class AvailabilityController : DisposableBase, IAvailabilityController
	{
		public event EventHandler<ConstraintChangedEventArgs> ConstraintChanged;

		private readonly IConstraintFactoryManager _constraintFactoryManager;
		/// <summary>
		/// Maps each registered type to its item; the items' Parent links and child sets form the
		/// tree that the update methods walk.
		/// </summary>
		private readonly Dictionary<Type, AvailabilityItem> _availabilityItems = new Dictionary<Type, AvailabilityItem>();

		public AvailabilityController()
		{
		}

		public AvailabilityController(IConstraintFactoryManager constraintFactoryManager)
		{
			_constraintFactoryManager = constraintFactoryManager;
		}

		/// <summary>
		/// A repeat call returns early and ignores parentType. A missing parent is added with no
		/// parent of its own and cannot gain one later, so add ancestors first: AddType(B, A)
		/// followed by AddType(A, Root) leaves A without a parent.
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
				AddType(parentType);
				parent = _availabilityItems[parentType];
			}

			_availabilityItems[type] = new AvailabilityItem(type, parent);
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unregistered type. Before the item's first
		/// initialization the constraint is only stored, and it counts once the item initializes;
		/// after that, the tree is recomputed at once.
		/// </summary>
		public void AddConstraint(Type type, IConstraint constraint)
		{
			var availabilityItem = _availabilityItems[type];

			AddConstraint(availabilityItem, constraint);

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

			return GetInitializedAvailabilityItem(type).CurrentConstraintLevel;
		}

		public IEnumerable<IConstraint> GetConstraints(Type type)
		{
			if (!_availabilityItems.ContainsKey(type))
			{
				return new List<IConstraint>();
			}

			var availabilityItem = GetInitializedAvailabilityItem(type);

			// The item's own constraints come first, then the parent's chain recursively, nearest
			// first: for B under A, B's constraints come before A's.
			var constraints = availabilityItem.Constraints.ToList();
			if (availabilityItem.Parent != null)
			{
				var parentConstraints = GetConstraints(availabilityItem.Parent.Type);
				if (parentConstraints != null)
				{
					constraints.AddRange(parentConstraints);
				}
			}

			return constraints;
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

				// The HashSet ignores a second add of the same delegate; the callback runs only on
				// later changes, not now.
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

			if (!availabilityItem.ConstraintAttributesCreated)
			{
				UpdateConstraintLevelRecursively(availabilityItem);
			}

			return availabilityItem;
		}

		private void AddConstraint(AvailabilityItem availabilityItem, IConstraint constraint)
		{
			availabilityItem.Constraints.Add(constraint);

			// Permanent constraints get no handlers; their level is read only when the item is
			// recomputed. A level change recomputes the tree, while a justification change only
			// re-sends the current level.
			if (!constraint.IsPermanent)
			{
				constraint.ConstraintLevelChanged += (sender, args) => UpdateConstraintLevelRecursively(availabilityItem);
				var changedConstraint = constraint as IJustificationChanged;
				if (changedConstraint != null)
				{
					changedConstraint.JustificationChanged += (sender, args) => NotifyConstraintChanged(availabilityItem);
				}
			}
		}

		private void UpdateConstraintLevelRecursively(AvailabilityItem availabilityItem, HashSet<AvailabilityItem> updatedItems = null)
		{
			if (IsDisposed)
			{
				return;
			}

			if (updatedItems == null)
			{
				updatedItems = new HashSet<AvailabilityItem>();
			}

			if (updatedItems.Contains(availabilityItem))
			{
				return;
			}

			// Example: for X under P with sibling Y, the set becomes {X, P}. P is recomputed, its
			// loop skips X and recomputes Y, then X and its children follow. Each item in the tree
			// updates once, after its parent.
			updatedItems.Add(availabilityItem);

			// First loop up in the hierarchy to make sure that parent constraint level itself is up-to-date
			if (availabilityItem.Parent != null)
			{
				UpdateConstraintLevelRecursively(availabilityItem.Parent, updatedItems);
			}


			UpdateConstraintLevel(availabilityItem);

			// Loop through all children and update them and their subscribers
			foreach (var child in availabilityItem.ChildAvailabilityItems)
			{
				UpdateConstraintLevelRecursively(child, updatedItems);
			}
		}

		private void UpdateConstraintLevel(AvailabilityItem availabilityItem)
		{
			if (!availabilityItem.ConstraintAttributesCreated)
			{
				CreateConstraintsFromAttributes(availabilityItem);
			}

			// Seeding with Enabled keeps Aggregate from throwing on an empty list, so an item with
			// no constraints and no parent gets Enabled.
			var constraintLevels = new List<ConstraintLevel> { ConstraintLevel.Enabled };
			constraintLevels.AddRange(availabilityItem.Constraints.Select(t => t.ConstraintLevel));

			if (availabilityItem.Parent != null)
			{
				constraintLevels.Add(availabilityItem.Parent.CurrentConstraintLevel);
			}

			var newConstraintLevel = constraintLevels.Aggregate((a, b) => a | b);
			var oldConstraintLevel = availabilityItem.CurrentConstraintLevel;
			availabilityItem.CurrentConstraintLevel = newConstraintLevel;

			// On an item's first computation the old value is the enum's default, so a
			// notification fires only if the result differs from it.
			if (newConstraintLevel != oldConstraintLevel)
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
			// The flag is set first so this runs once per item; the private AddConstraint does not
			// recompute levels and leaves that to the caller.
			availabilityItem.ConstraintAttributesCreated = true;

			var constraintAttributes = availabilityItem.Type.GetConstraintAttributes();

			var constraints = constraintAttributes.Select(t => _constraintFactoryManager.GetConstraint(t)).ToList();
			foreach (var constraint in constraints)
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
			var constraintArgs = new ConstraintChangedEventArgs(availabilityItem.Type, availabilityItem.CurrentConstraintLevel);
			ConstraintChanged?.Invoke(this, constraintArgs);

			// Callbacks must not subscribe or unsubscribe on this item, because changing a HashSet
			// while enumerating it throws InvalidOperationException.
			foreach (var subscriber in availabilityItem.Subscribers)
			{
				subscriber.Invoke(constraintArgs);
			}
		}
	}

	public static class AvailabilityControllerExtensions
	{
		/// <summary>
		/// Modules and submodules are added before features, each with its parent module's type or
		/// null. The order matters because AddType ignores the parent argument for a type that is
		/// already present.
		/// </summary>
		public static void InitializeWithSettingsTypes(this IAvailabilityController availabilityController, Configuration.IUserSettings userSettings)
		{
			var structure = userSettings.Structure;
			foreach (var module in structure.ModulesAndSubmodules)
			{
				availabilityController.AddType(module.Type, structure.GetParentModuleNode(module.Type)?.Type);
			}

			foreach (var feature in structure.Features)
			{
				availabilityController.AddType(feature.Type, structure.GetParentModuleNode(feature.Type)?.Type);
			}
		}
	}
}
