/*
 * Adds generic and Type-based shortcuts over the availability controller, plus a standalone
 * OR-combination of constraint levels, filters and justification collectors. It also supplies
 * factories for delegates that re-read a type's level on every call, so they follow later changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl
{
	public static class AvailabilityExtensions
	{
		public static IEnumerable<IConstraint> ConstraintsFor<T>(this IAvailabilityController availabilityController)
		{
			return availabilityController.ConstraintsFor(typeof(T));
		}

		public static IEnumerable<IConstraint> ConstraintsFor(this IAvailabilityController availabilityController, Type type)
		{
			return availabilityController.GetConstraints(type);
		}

		public static ConstraintLevel? ConstraintLevelFor<T>(this IAvailabilityController availabilityController)
		{
			return availabilityController.GetConstraintLevel(typeof(T));
		}

		/// <summary>
		/// Combines levels like the controller but with no parent: null input gives null, an empty
		/// sequence gives Enabled, and otherwise Enabled is ORed with each constraint's level.
		/// </summary>
		public static ConstraintLevel? GetConstraintLevel(this IEnumerable<IConstraint> constraints)
		{
			if (constraints == null)
			{
				return null;
			}

			var constraintLevels = new List<ConstraintLevel> { ConstraintLevel.Enabled };
			constraintLevels.AddRange(constraints.Select(t => t.ConstraintLevel));

			return constraintLevels.Aggregate((a, b) => a | b);
		}

		public static IEnumerable<TSource> ExceptOfType<TSource, TExcept>(this IEnumerable<TSource> source) where TExcept : IConstraint
		{
			// The check uses each element's runtime type, so any subclass of TExcept is dropped as
			// well.
			return source.Where(t => !(t is TExcept));
		}

		public static IEnumerable<TJustification> GetJustifications<TJustification>(this IEnumerable<IJustifyingConstraint<TJustification>> sourceConstraints)
		{
			// Duplicate justifications are removed using default equality.
			return sourceConstraints.Select(t => t.Justification).Distinct();
		}

		public static IEnumerable<TJustification> GetJustifications<TJustification>(this IEnumerable<IJustifyingEnumerableConstraint<TJustification>> sourceConstraints)
		{
			return sourceConstraints.SelectMany(t => t.Justifications).Distinct();
		}

		public static Func<bool> CreateIsEnabledFunc<T>(this IAvailabilityController availabilityController)
		{
			return availabilityController.CreateIsEnabledFunc(typeof(T));
		}

		public static Func<bool> CreateIsEnabledFunc(this IAvailabilityController availabilityController, Type type)
		{
			// The level is read when the delegate runs, not when it is created. For an
			// unregistered type GetConstraintLevel yields null, and Value then throws
			// InvalidOperationException.
			return () => !availabilityController.GetConstraintLevel(type).Value.HasFlag(ConstraintLevel.Disabled);
		}

		public static Func<bool> CreateIsVisibleFunc<T>(this IAvailabilityController availabilityController)
		{
			return availabilityController.CreateIsVisibleFunc(typeof(T));
		}

		public static Func<bool> CreateIsVisibleFunc(this IAvailabilityController availabilityController, Type type)
		{
			return () => !availabilityController.GetConstraintLevel(type).Value.HasFlag(ConstraintLevel.NotExposed);
		}
	}
}
