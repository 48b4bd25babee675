/*
 * Supplies generic and Type-based shortcuts over IAvailabilityController: constraint lists,
 * combined levels, enabled and visible checks, and beta detection. The enabled and visible checks
 * return delegates that query the controller each time they are invoked, so they reflect later
 * constraint changes. GetConstraintLevel recombines an arbitrary constraint list with the same OR
 * rule the controller uses, but without any parent level. The remaining helpers filter constraints
 * by runtime type or collect their distinct justifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl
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

		public static ConstraintLevel? GetConstraintLevel(this IEnumerable<IConstraint> constraints)
		{
			// A null sequence yields null; an empty one yields level 0.
			if (constraints == null)
			{
				return null;
			}

			var constraintLevels = new List<ConstraintLevel> {(ConstraintLevel) 0};
			constraintLevels.AddRange(constraints.Select(t => t.ConstraintLevel));

			var result = constraintLevels.Aggregate((a, b) => a | b);

			return result;
		}

		public static IEnumerable<TSource> ExceptOfType<TSource, TExcept>(this IEnumerable<TSource> source) where TExcept : IConstraint
		{
			// Removes elements whose runtime type is TExcept or derives from it.
			return source.Where(t => !(t is TExcept));
		}


		public static IEnumerable<TJustification> GetJustifications<TJustification>(this IEnumerable<IJustifyingConstraint<TJustification>> sourceConstraints)
		{
			// Repeated justifications across constraints are reported once, judged by default
			// equality.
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
			// The level is read each time the delegate runs. For an unregistered type,
			// GetConstraintLevel returns null, so .Value throws InvalidOperationException.
			return () => !availabilityController.GetConstraintLevel(type).Value.HasFlag(ConstraintLevel.Disabled);
		}

		public static Func<bool> CreateIsVisibleFunc<T>(this IAvailabilityController availabilityController)
		{
			return availabilityController.CreateIsVisibleFunc(typeof(T));
		}

		public static Func<bool> CreateIsVisibleFunc(this IAvailabilityController availabilityController, Type type)
		{
			// Visible means the Hidden flag is clear, whether or not Disabled is set.
			return () => !availabilityController.GetConstraintLevel(type).Value.HasFlag(ConstraintLevel.Hidden);
		}

		public static bool IsBeta<T>(this IAvailabilityController availabilityController)
		{
			return availabilityController.IsBeta(typeof (T));
		}

		public static bool IsBeta(this IAvailabilityController availabilityController, Type type)
		{
			// GetConstraints includes ancestor constraints, so a module's maturity constraint also
			// marks its features as beta.
			var releaseMaturityConstraint = availabilityController.GetConstraints(type).OfType<ReleaseMaturityConstraint>().ToList();

			if (releaseMaturityConstraint.Count == 0)
			{
				return false;
			}

			// Any maturity constraint whose minimum is something other than Release makes the type
			// count as beta.
			return releaseMaturityConstraint.Any(t => t.MinimalReleaseMaturity != ReleaseMaturity.Release);
		}
	}
}
