/*
 * Picks the interactor that the user's gaze is focused on by combining four inputs: interactor
 * snapshots, gaze points, the engine interaction mode, and eye info data. The constructor wires Rx
 * pipelines that keep sliding buffers of recent snapshots and gaze points, throttle them, pair
 * them with the scoring pattern chosen by the current mode, and pass them to ScoreInteractors.
 * ScoreInteractors picks the buffered snapshot that best matches the latest gaze and decides
 * whether to average the gaze. It then computes a modifier for each interactor and calls
 * ScoreInteractor, which sums pattern weights over each interactor's area and removes areas
 * already claimed. A Scan carries the previous winner into PickANewWinner, together with a dynamic
 * threshold computed from eye info data. Every subscription lives in one CompositeDisposable that
 * is released on disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.EyeTracking.Toolkit;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;


namespace Tobii.EyeX.Core.Nodes.InteractorSelection
{
	/// <summary>
	/// The input slots carry, in order, snapshots, gaze points, interaction mode and eye info data;
	/// the output pairs a snapshot with the id of the gaze-focused interactor and its scored
	/// candidates.
	/// </summary>
	internal class FocusedInteractorSelectionNode : RxPropagatorNode<ISnapshot, TimestampedVector2Package, TimestampedEngineInteractionMode, TimestampedEyeInfoData, TimestampedSnapshotWithGazeFocus>
	{
		/// <summary>
		/// The setter switches all four inputs together, but the getter reads only Target4, so it
		/// reports the shared value only while the targets are changed through this setter.
		/// </summary>
		internal bool ProcessData
		{
			get
			{
				return Target4.WantsData;
			}

			set
			{
				Target1.WantsData = value;
				Target2.WantsData = value;
				Target3.WantsData = value;
				Target4.WantsData = value;
			}
		}

		private const double PPMM = 3.7795275590551185;
		/// <summary>
		/// Each radius is passed both to Generate and to the pattern's weight function; the larger
		/// radii apply in activatable and pannable modes.
		/// </summary>
		internal const double NormalPatternRadius = 15.874999999999998;
		internal const double ActivatablePatternRadius = 23.812499999999996;
		internal const double PannablePatternRadius = 31.749999999999996;

		// Snapshot buffer size should be set to minimum of 2 since it is used to calculate time difference, and we need last and last->last -snapshot combination.
		private const int SnapshotBufferSize = 3;
		/// <summary>
		/// With a buffer of 3, index 2 is the newest snapshot and index 1 is the one before it,
		/// which is the pair that snapshotChanged compares.
		/// </summary>
		private const int LatestSnapshotIndex = SnapshotBufferSize - 1;

		// Gaze data buffer size should always be at least two since it is used to calculate time difference
		private const int GazeDataBufferSize = 10;
		private const int LatestGazeDataIndex = GazeDataBufferSize - 1;

		/// <summary>
		/// Holds every subscription made in the constructor so DisposeManagedResources can end them
		/// all at once.
		/// </summary>
		private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

		public FocusedInteractorSelectionNode(bool moreThanOneLink, IStateManager stateManager, ITimestamper timestamper) : base(moreThanOneLink)
		{
			var stateValueContainerClient = new StateValueContainerClient(stateManager);

			var maximumFrequency = stateManager.GetStateValueOrFallback("global.interactorSelection.constants.maximumFrequency", 65.0);
			var maximumIntroducedLatency = stateManager.GetStateValueOrFallback("global.interactorSelection.constants.maximumIntroducedLatency", 10.0);
			// With the fallbacks, 1000 / 65 ≈ 15.4 ms is capped by the 10 ms latency limit, giving
			// a 10 ms throttling interval.
			var throttlingInterval = MathHelper.Min(1000.0 / maximumFrequency, maximumIntroducedLatency);

			var improvedInteractorSelectionStatus = new ImprovedInteractorSelectionStatus(stateValueContainerClient);

			// The threshold parameters are kept as containers and read through .Value inside the
			// pipeline, so later state changes take effect without rebuilding it.
			var dynamicThresholdM = stateValueContainerClient.GetContainerOrDummy("global.threshold.m", 0.1);
			var dynamicThresholdInverseK = stateValueContainerClient.GetContainerOrDummy("global.threshold.invK", 100.0);
			var dynamicThresholdMin = stateValueContainerClient.GetContainerOrDummy("global.threshold.min", 0.3);
			var dynamicThresholdMax = stateValueContainerClient.GetContainerOrDummy("global.threshold.max", 0.7);

			var snapshotTrackingLostTimeoutMs = stateValueContainerClient.GetStateValueOrFallback("global.interactorSelection.trackingLostTimeoutMs", 100.0);

			// Used only to size the empty full-screen snapshot emitted when tracking is lost.
			var displaySize = stateValueContainerClient.GetContainer<Size>("eyeTracking.displaySize");

			// PDF with SI (mm) unit of x.
			Func<double, double, double> gaussWeightFunction = GaussPdf;

			// Even weight distribution
			Func<double, double, double> evenWeightFunction = (area, totalArea) => area / totalArea;

			// Normal pattern
			var normalPattern = new CircularScoringPattern();
			// Each area of the normal pattern is weighted by the Gaussian of its distance r, with
			// the pattern radius as the scale.
			normalPattern.Generate(1.0583333333333331, 1.3229166666666665, NormalPatternRadius, r => gaussWeightFunction(r, NormalPatternRadius));

			// Activatable mode: A larger area pattern
			var activatablePattern = new CircularScoringPattern();
			activatablePattern.Generate(1.0583333333333331, 1.3229166666666665, ActivatablePatternRadius, r => gaussWeightFunction(r, ActivatablePatternRadius));

			// Pannable mode: A larger area pattern
			var pannablePattern = new CircularScoringPattern();
			// The pannable pattern ignores distance and gives every area the same weight, 1 / (π
			// R²) with R the pannable radius.
			pannablePattern.Generate(2.1166666666666663, 2.645833333333333, PannablePatternRadius, _ => evenWeightFunction(1.0, Math.PI * MathHelper.Pow(PannablePatternRadius, 2)));

			// These wrappers let ScoreInteractor exclude areas already claimed; each list is
			// reused across scoring passes and reset at the start of every ScoreInteractors call.
			var normalPatternWeightedAreaList = new ExcludingLinkedList<WeightedArea>(normalPattern.WeightedAreas);
			var activatablePatternWeightedAreaList = new ExcludingLinkedList<WeightedArea>(activatablePattern.WeightedAreas);
			var pannablePatternWeightedAreaList = new ExcludingLinkedList<WeightedArea>(pannablePattern.WeightedAreas);

			// All inputs start out not wanting data until ProcessData is set to true from outside.
			ProcessData = false;

			// When both flags are set, the activation flag wins over panning; StartWith seeds the
			// normal pattern so the later CombineLatest can emit before any mode arrives.
			var currentModifierAndWeights = Input3Observable
				.Select(mode =>
				{
					ExcludingLinkedList<WeightedArea> patternWeights;
					double patternRadius;
					BehaviorType appropriateModifier;

					//Enum flag checking
					if (mode.Data.HasFlag(EngineInteractionModes.ActivationMode))
					{
						patternWeights = activatablePatternWeightedAreaList;
						patternRadius = activatablePattern.Radius;
						appropriateModifier = BehaviorType.Activatable;
					}
					else if (mode.Data.HasFlag(EngineInteractionModes.PanningMode))
					{
						patternWeights = pannablePatternWeightedAreaList;
						patternRadius = pannablePattern.Radius;
						appropriateModifier = BehaviorType.Pannable;
					}
					else
					{
						patternWeights = normalPatternWeightedAreaList;
						patternRadius = normalPattern.Radius;
						appropriateModifier = BehaviorType.GazeAware;
					}

					return new { patternWeights, patternRadius, scoreType = appropriateModifier };
				})
				.StartWith(new { patternWeights = normalPatternWeightedAreaList, patternRadius = normalPattern.Radius, scoreType = BehaviorType.GazeAware });

			// Interactors are compared by Id only, so the same id with different bounds counts as
			// equal.
			var interactorIdComparor = EqualityComparerFactory<IInteractor>.Create(interactor => interactor.Id);

			// True when the newer snapshot has a later timestamp, a different interactor count, or
			// any id missing from the previous one; Except runs only one way, and the count check
			// covers removals.
			Func<ISnapshot, ISnapshot, bool> snapshotChanged = (last, current) => current.Timestamp > last.Timestamp || current.Interactors.Count() != last.Interactors.Count() || current.Interactors.Except(last.Interactors, interactorIdComparor).Any();

			// Synchronized because two sources push into it, input 1 and the tracking-lost
			// generator below.
			var snapshotDataSubject = Subject.Synchronize(new Subject<ISnapshot>());

			Input1Observable.Subscribe(snapshotDataSubject).AddToDisposable(_disposableResources);

			// Three default snapshots seed the window, so Buffer(3, 1) emits a full three-item
			// sliding window from the very first real snapshot on.
			var snapshot = snapshotDataSubject.StartWith(RecursionExtensions.Generate<ISnapshot>(Snapshot.Default, (d, i) => d, (d, i) => i < SnapshotBufferSize).ToArray()) // seed collection with empty snapshots
				.Buffer(SnapshotBufferSize, 1)
				.Select(buffer => new { snapshots = buffer, changed = snapshotChanged(buffer[LatestSnapshotIndex - 1], buffer[LatestSnapshotIndex]) });

			// The gaze buffer is seeded the same way with ten default points, so index 9 is always
			// the newest gaze point.
			var gazePoints = Input2Observable.StartWith(RecursionExtensions.Generate(TimestampedVector2Package.Default, (d, i) => d, (d, i) => i < GazeDataBufferSize).ToArray()) // seed collection with empty gaze points
				.Buffer(GazeDataBufferSize, 1);

			// The fixation speed should not change based on stored state.
			// IsEnabled should not change in the middle of interaction batteh.
			var fixationSpeedData = new ValueSubject<IList<ITimestampedData<Tuple<bool, double, double>>>>(new List<ITimestampedData<Tuple<bool, double, double>>>());
			// The flag is checked only once, here; enabling fixation speed later never subscribes,
			// and the value then stays an empty list.
			if (improvedInteractorSelectionStatus.CheckForFixationSpeed)
			{
				Input4Observable.HasFixationSpeed().Buffer(GazeDataBufferSize, 1).Subscribe(fixationSpeedData).AddToDisposable(_disposableResources);
			}

			// Valid eye data is sampled every 245 ms and mapped to m + data / invK, then clamped;
			// with the fallbacks, 30 gives 0.1 + 0.3 = 0.4, and 100 gives 1.1, which is clamped to
			// 0.7.
			var calculatedDynamicThresholdFraction = Input4Observable.Where(data => GazeDataValidityClassifier.IsValid(data.Data)).Framerate(TimeSpan.FromMilliseconds(245.0))
				.Select(data => data.Data)
				.Select(data => dynamicThresholdM.Value + data / dynamicThresholdInverseK.Value)
				.Select(data => MathHelper.Clamp(data, dynamicThresholdMin.Value, dynamicThresholdMax.Value));

			// Holds 0.4 as the threshold until the first computed value arrives.
			var dynamicThreshold = new ValueSubject<double>(0.4);
			calculatedDynamicThresholdFraction.Subscribe(dynamicThreshold).AddToDisposable(_disposableResources);

			// Create empty full screen snapshots when valid gaze data is lost
			Input4Observable.IsValid()
				.Presence(timestamper, TimeSpan.FromMilliseconds(snapshotTrackingLostTimeoutMs), TimeSpan.FromMilliseconds(snapshotTrackingLostTimeoutMs))
				.WhereFalse()
				.Select(_ => CreateEmptyFullScreenSnapshot(timestamper.GetTimestampMs(), displaySize.Value))
				.Subscribe(snapshotDataSubject).AddToDisposable(_disposableResources);

			// Snapshots pass a Throttle keyed on the newest snapshot timestamp, which also
			// receives the changed flag. They are paired with the latest gaze buffer, stamped with
			// the later of the two timestamps, and throttled again. They are then paired with the
			// current pattern, scored, and reduced by Scan, which hands the previous winner id and
			// the current threshold to PickANewWinner.
			snapshot
				.Throttle(throttlingInterval, snapshotData => snapshotData.snapshots[LatestSnapshotIndex].Timestamp, snapshotData => snapshotData.changed)
				.CombineLatest(gazePoints, (snapshotData, gazeData) => new { snapshotData, gazeData, timestamp = MathHelper.Max(snapshotData.snapshots[LatestSnapshotIndex].Timestamp, gazeData[LatestGazeDataIndex].Timestamp) })
				.Throttle(throttlingInterval, data => data.timestamp)
				.CombineLatest(currentModifierAndWeights, (data, pattern) => new { data.snapshotData.snapshots, data.gazeData, pattern.patternWeights, pattern.patternRadius, pattern.scoreType, data.timestamp })
				.Select(data =>
				{
					// Fixation speed data is read at scoring time, so it is the latest buffered
					// list rather than the one present when the snapshot arrived.
					var scoredInteractors = ScoreInteractors(data.snapshots, data.gazeData, data.patternWeights, data.patternRadius, data.scoreType, fixationSpeedData.Value, improvedInteractorSelectionStatus);
					return new TimestampedScoredInteractorSet(data.snapshots[LatestSnapshotIndex], scoredInteractors, data.timestamp);
				})
				// Seed scan with initial values
				.Scan(new { snapshot = (ISnapshot)Snapshot.Default, winner = DefaultScoredInteractor, timestamp = double.NegativeInfinity, candidates = Enumerable.Empty<ScoredInteractorCandidate>() },
					(current, potentials) => new { snapshot = potentials.Snapshot, winner = potentials.PickANewWinner(current.winner.Interactor.Id, dynamicThreshold.Value), timestamp = potentials.Timestamp, candidates = potentials.Candidates() })
				.Select(data => new TimestampedSnapshotWithGazeFocus(data.snapshot, data.winner.Interactor.Id, data.timestamp, data.candidates))
				.Subscribe(OutputObserver)
				.AddToDisposable(_disposableResources);
		}

		/// <summary>
		/// With s = scale / 2 this returns 2 / (2π s²) · exp(−x² / s²); at x = 0 the value is 1 /
		/// (π s²).
		/// </summary>
		private static double GaussPdf(double x, double scale)
		{
			return 2.0 / (MathHelper.Pow(scale / 2, 2) * 2 * Math.PI) * MathHelper.Exp(-MathHelper.Pow(x, 2) / MathHelper.Pow(scale / 2, 2));
		}

		/// <summary>
		/// The rectangle is centered on the origin: a 1920 × 1080 display gives x = −960, y = −540,
		/// width 1920, height 1080; it holds no interactors, so scoring falls back to empty space.
		/// </summary>
		private static ISnapshot CreateEmptyFullScreenSnapshot(double timestamp, Size displaySize)
		{
			return Snapshot.Create(timestamp, Bounds.CreateRectangular(-displaySize.Width / 2, -displaySize.Height / 2, displaySize.Width, displaySize.Height), Enumerable.Empty<IInteractor>(), Enumerable.Empty<string>());
		}

		/// <summary>
		/// Score 0.4 is used both as the Scan seed's winner and whenever there is nothing to score.
		/// </summary>
		private static readonly ScoredInteractor DefaultScoredInteractor = new ScoredInteractor { Interactor = Interactor.Default, Score = 0.4 };

		private static IEnumerable<ScoredInteractor> ScoreInteractors(IList<ISnapshot> snapshots, IList<TimestampedVector2Package> gazeData, ExcludingLinkedList<WeightedArea> patternWeightedAreas, double patternRadius, BehaviorType scoreType, IList<ITimestampedData<Tuple<bool, double, double>>> fixationSpeedData, ImprovedInteractorSelectionStatus improvedInteractorSelectionStatus)
		{
			if (snapshots.All(snapshot => snapshot.Bounds == null))
				return new[] { DefaultScoredInteractor };

			var latestEngineGazeData = gazeData[LatestGazeDataIndex].ToEngineTimestampedData();
			var latestGazeData = gazeData[LatestGazeDataIndex];
			var latestGazeTimestamp = latestGazeData.Data.Timestamp;

			// Defaults to the newest snapshot when no time-based match is made.
			var matchingSnapshot = 2;
			// Finds the first buffered snapshot newer than the latest gaze point; a negative
			// result is treated as no such snapshot.
			var timestampSnapshotIndex = snapshots.IndexOfFirst(snapshot => snapshot.Timestamp > latestGazeData.Data.Timestamp);
			var secondaryTimestampSnapshotIndex = timestampSnapshotIndex - 1;

			// In very rare conditions gaze data corresponding to latest snapshot index might not be available and we must use the previous one.
			if (improvedInteractorSelectionStatus.CheckForSnapshotChanges
				&& timestampSnapshotIndex >= 0)
			{
				if (timestampSnapshotIndex > 0)
				{		
					// Picks whichever neighbour is closer in time to the gaze: for snapshots at
					// 100, 120 and 140 with gaze at 125, index 2 is 15 away and index 1 is 5 away,
					// so index 1 wins; a tie goes to the older one.
					matchingSnapshot = (snapshots[timestampSnapshotIndex].Timestamp - latestGazeTimestamp) < (latestGazeTimestamp - snapshots[secondaryTimestampSnapshotIndex].Timestamp) ? timestampSnapshotIndex : secondaryTimestampSnapshotIndex;
				}
				else
				{
					// Even the oldest snapshot is newer than the gaze, so the oldest is used and
					// the timestamp pair becomes indices 1 and 0.
					matchingSnapshot = 0;
					timestampSnapshotIndex = 1;
					secondaryTimestampSnapshotIndex = 0;
				}
			}
			else
			{
				// Without a time-based match, the newest and previous snapshots form the pair used
				// for movement checks.
				timestampSnapshotIndex = 2;
				secondaryTimestampSnapshotIndex = timestampSnapshotIndex - 1;
			}

			var closestSnapshot = snapshots[matchingSnapshot];

			// Interactors without bounds or with BoundsType None are dropped here and in every
			// later filter.
			var closestInteractors = closestSnapshot.Interactors.Where(interactor => interactor.Bounds != null && interactor.Bounds.BoundsType != BoundsType.None).ToList();
			var matchingIndex = matchingSnapshot;
			var matchingInteractors = closestInteractors;
			var emptySnapshot = true;
			var moreThanOneSnapshotNeeded = false;
			// Only runs when an older snapshot was matched, because only then do newer snapshots
			// exist to compare against.
			if (improvedInteractorSelectionStatus.CheckForSnapshotChanges
				&& matchingSnapshot < LatestSnapshotIndex)
			{
				// Collects interactors from all snapshots newer than the match, keeping one per
				// id.
				var uniqueInteractorsInNewerSnapshots = snapshots.Skip(matchingSnapshot + 1)
					.SelectMany(snapshot => snapshot.Interactors)
					.Where(interactor => interactor.Bounds != null && interactor.Bounds.BoundsType != BoundsType.None)
					.DistinctBy(inter => inter.Id).ToList();

				var interactorsMatchedByOnlyNewerSnapshot = uniqueInteractorsInNewerSnapshots.Where(newerInteractor => closestInteractors
					.All(olderInteractor => olderInteractor.Id != newerInteractor.Id)).ToList();

				// Interactors that vanish from all newer snapshots even though every newer
				// snapshot's bounds still intersect their rectangle.
				var interactorsMissingFromNewerSnapshots = closestInteractors.Where(olderInteractor => uniqueInteractorsInNewerSnapshots
					.All(newerInteractor => newerInteractor.Id != olderInteractor.Id))
					.Select(olderInteractor => new { olderInteractor, bounds = olderInteractor.Bounds.ToRectangleNoTypeCheck()})
					.Where(olderInteractorWithBounds => snapshots.Skip(matchingSnapshot + 1)
						.All(snapshot => snapshot.Bounds.ToRectangleNoTypeCheck().IntersectsWith(olderInteractorWithBounds.bounds)))
					.Select(olderInteractorWithBounds => olderInteractorWithBounds.olderInteractor).ToList();
					
				var gazePos = latestGazeData.Data.Data;
				// Moves forward until a snapshot's bounds contain the gaze position, stopping at
				// the newest; the timestamp pair moves along with it.
				while (snapshots[matchingIndex].Bounds.BoundsType == BoundsType.None
					|| !snapshots[matchingIndex].Bounds.ToRectangleNoTypeCheck().ContainsNoEmptyCheck(ref gazePos))
				{
					if (matchingIndex == LatestSnapshotIndex)
						break;

					matchingIndex++;
					timestampSnapshotIndex++;
					secondaryTimestampSnapshotIndex++;
				}

				if (matchingIndex != matchingSnapshot)
				{
					if (matchingIndex == LatestSnapshotIndex)
					{
						// Keeps the pair inside the buffer: if timestampSnapshotIndex advanced
						// from 2 to 3, it returns to 2 and the secondary index becomes 1.
						timestampSnapshotIndex = Math.Min(timestampSnapshotIndex, LatestSnapshotIndex);
						secondaryTimestampSnapshotIndex = timestampSnapshotIndex - 1;
					}
					matchingInteractors = snapshots[matchingIndex].Interactors.Where(interactor => interactor.Bounds != null && interactor.Bounds.BoundsType != BoundsType.None).ToList();
				}
				else
				{
					matchingInteractors = closestInteractors;
				}

				// Any appearing or vanishing interactor marks the scene as changing and clears
				// emptySnapshot, which skips the moving-interactor check.
				if (interactorsMatchedByOnlyNewerSnapshot.Any() || interactorsMissingFromNewerSnapshots.Any())
				{
					moreThanOneSnapshotNeeded = true;
					emptySnapshot = false;
				}
			}

			var movingInteractorsDetected = false;
			if (improvedInteractorSelectionStatus.CheckForMovingInteractors
				&& emptySnapshot)
			{
				// Reuses lists that were already filtered when an index coincides with the matched
				// or closest snapshot, and filters the snapshot otherwise.
				var frontInteractors = (timestampSnapshotIndex == matchingIndex ? matchingInteractors
				: timestampSnapshotIndex == matchingSnapshot ? closestInteractors
					: snapshots[timestampSnapshotIndex].Interactors
						.Where(interactor => interactor.Bounds != null && interactor.Bounds.BoundsType != BoundsType.None).ToList()).Select(frontInteractor => new { id = frontInteractor.Id, boundsRectangle = frontInteractor.Bounds.ToRectangleNoTypeCheck() });

				var backInteractors = (secondaryTimestampSnapshotIndex == matchingIndex ? matchingInteractors
					: secondaryTimestampSnapshotIndex == matchingSnapshot ? closestInteractors
						: snapshots[secondaryTimestampSnapshotIndex].Interactors
							.Where(interactor => interactor.Bounds != null && interactor.Bounds.BoundsType != BoundsType.None).ToList()).Select(backInteractor => new { id = backInteractor.Id, boundsRectangle = backInteractor.Bounds.ToRectangleNoTypeCheck() });

				// Interactors present in both snapshots are joined by id; any change in rectangle
				// counts as movement, since hasMovement can only be true when boundsDiffer is.
				movingInteractorsDetected = frontInteractors
					.Join(backInteractors, frontInteractor => frontInteractor.id, backInteractor => backInteractor.id, (frontInteractor, backInteractor) =>
					{
						var boundsDiffer = !frontInteractor.boundsRectangle.Equals(backInteractor.boundsRectangle);
						var diff = boundsDiffer ? frontInteractor.boundsRectangle.Center - backInteractor.boundsRectangle.Center : Vector2.Zero;
						var hasMovement = boundsDiffer && !diff.Equals(Vector2.Zero);
						return new { id = frontInteractor.id, boundsDiffer, hasMovement, movement = diff };
					}).Any(data => data.boundsDiffer || data.hasMovement);
			}

			// By default the gaze used is the engine form of the newest gaze point.
			var gaze = latestEngineGazeData.Vector2;

			var processIterationDetected = moreThanOneSnapshotNeeded || movingInteractorsDetected;

			var smoothPersuiteDetected = false;
			if (improvedInteractorSelectionStatus.CheckForFixationSpeed
				&& !processIterationDetected)
			{
				// Flags pursuit when either of the last two entries has Item1 false, or when fewer
				// than 4 of the entries from index 5 onward (five entries when full) have Item1
				// true; an empty list gives a count of 0 and so is flagged.
				if (fixationSpeedData.Skip(GazeDataBufferSize - 2).Any(data => !data.Data.Item1) || fixationSpeedData.Skip(5).Count(data => data.Data.Item1) < 4) // Relaxation of intentionally slow pursuits.
				{
					smoothPersuiteDetected = true;
				}
			}

			if (improvedInteractorSelectionStatus.IsEnabled
				&& !processIterationDetected
				&& !smoothPersuiteDetected)
			{
				// Averages the five newest raw gaze points, indices 5 to 9; x values of 10, 12,
				// 14, 16 and 18 give 14.
				gaze = gazeData.Skip(LatestGazeDataIndex - 4).Aggregate(Vector2.Zero, (current, next) => current + next.Data.Data / 5.0);
			}

			// Reversed, so the interactor listed last in the snapshot is scored first and claims
			// shared pattern areas before those listed earlier.
			var interactorsInReversedArray = matchingInteractors.AsEnumerable().Reverse().ToArray();

			// Returns 1.0 in gaze-aware mode. Otherwise it returns 1.5 if the interactor has the
			// mode's behavior, 0.3 if it is activatable while in pannable mode, and 0.7 for
			// everything else.
			Func<IInteractor, double> getModifierScore = interactor =>
			{
				if (scoreType == BehaviorType.GazeAware)
					return 1.0;

				var containsScoreType = interactor.Behaviors.Any(behavior => behavior.BehaviorType == scoreType);
				if (containsScoreType)
					return 1.5;

				var containsActivatable = scoreType != BehaviorType.Activatable && interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.Activatable);

				return containsActivatable ? 0.3 : 0.7;
			};

			// A value of −1 marks an interactor whose modifier is not yet set; later steps fill
			// each entry only while it is still negative.
			var scoreDictionary = interactorsInReversedArray.ToDictionary(interactor => interactor.Id, interactor => -1.0);

			if (scoreType == BehaviorType.Pannable)
			{
				var interactorDictionary = interactorsInReversedArray.ToDictionary(interactor => interactor.Id);
				var pannableInteracorIds = interactorsInReversedArray.Where(interactor => interactor.Behaviors.Any(behaviour => behaviour.BehaviorType == BehaviorType.Pannable)).Select(interactor => interactor.Id).ToList();

				//Recursive lamba function that accesses the interactor dictionary
				Func<IInteractor, bool> scoreTreeWhenInPannableMode = null;
				// Walks up the ParentId chain and returns true when some ancestor is pannable.
				// Non-pannable descendants of a pannable interactor get 1.0, pannable ones get
				// their modifier, and interactors with no pannable ancestor get their modifier
				// too.
				scoreTreeWhenInPannableMode = interactor =>
				{
					// The root is higher in hierarchy than a possible pannable interactor. Therefore checking for root first.
					if (interactor.ParentId == "_RootId")
					{
						// An interactor whose parent id is "_RootId" ends the walk and is never
						// treated as under a pannable parent.
						if (scoreDictionary[interactor.Id] < 0.0)
							scoreDictionary[interactor.Id] = getModifierScore(interactor);

						return false;
					}

					if (pannableInteracorIds.Contains(interactor.ParentId) || scoreTreeWhenInPannableMode(interactorDictionary[interactor.ParentId]))
					{
						if (scoreDictionary[interactor.Id] < 0.0)
							scoreDictionary[interactor.Id] = pannableInteracorIds.Contains(interactor.Id) ? getModifierScore(interactor) : 1.0;

						return true;
					}

					if (scoreDictionary[interactor.Id] < 0.0)
						scoreDictionary[interactor.Id] = getModifierScore(interactor);

					return false;
				};

				//Enter recursive lambda function for all interactors not yet scored
				foreach (var interactor in interactorsInReversedArray.Where(interactor => scoreDictionary[interactor.Id] < 0.0))
				{
					scoreTreeWhenInPannableMode(interactor);
				}
			}
			else
			{
				foreach (var interactor in interactorsInReversedArray)
					scoreDictionary[interactor.Id] = getModifierScore(interactor);
			}

			// With no interactors, or none that has any behavior, only the default candidate is
			// returned.
			if (interactorsInReversedArray.Length == 0 || !interactorsInReversedArray.Any(interactor => interactor.Behaviors.Any()))
				return new [] { DefaultScoredInteractor };

			var scoredInteractors = new List<ScoredInteractor>();

			// Restores areas excluded during the previous call so that each pass starts from the
			// full pattern.
			patternWeightedAreas.Reset();

			var currentTotalEmptySpaceScore = 0.0;

			var gazePointPos = gaze;

			foreach (var interactor in interactorsInReversedArray)
			{
				// Scores are computed in reversed order, and the shared empty-space total
				// accumulates by reference across interactors.
				var score = ScoreInteractor(interactor, patternWeightedAreas, gazePointPos, patternRadius, scoreDictionary[interactor.Id], ref currentTotalEmptySpaceScore);
				scoredInteractors.Add(new ScoredInteractor { Interactor = interactor, Score = score });
			}

			//Add remaining pattern areas to empty space score
			foreach (var weightedArea in patternWeightedAreas)
				currentTotalEmptySpaceScore += weightedArea.WeightTimesArea * 0.4;

			// Empty space becomes a candidate of its own under Interactor.Default; its total
			// covers areas absorbed by behaviorless interactors plus unclaimed areas, each
			// weighted 0.4.
			scoredInteractors.Add(new ScoredInteractor { Interactor = Interactor.Default, Score = currentTotalEmptySpaceScore });

			return scoredInteractors;
		}

		/// <summary>
		/// Sums pattern weight over the interactor's area around the gaze point and multiplies it
		/// by the modifier. Areas inside the interactor that it claims are excluded from later
		/// interactors, and behaviorless interactors send their areas to the empty-space total
		/// instead.
		/// </summary>
		private static double ScoreInteractor(IInteractor interactor, ExcludingLinkedList<WeightedArea> weightedAreas, Vector2 gazePointPos, double patternAreaRadius, double interactorScoreModifier, ref double emptySpaceScore)
		{
			var interactorBounds = interactor.Bounds.ToRectangleNoTypeCheck();
			var interactorLeft = interactorBounds.X;
			var interactorRight = interactorBounds.Right;
			var interactorTop = interactorBounds.Y;
			var interactorBottom = interactorBounds.Bottom;

			var behaviors = interactor.Behaviors;
			// Behaviors count only while the interactor is enabled; a disabled interactor is
			// handled like one with no behaviors.
			var activeBehaviors = behaviors.Any() && interactor.IsEnabled;

			IInteractorWeightDistribution interactorWeightDistribution = EmptyInteractorWeightDistribution.Default;
			
			if (interactor.Mask != null)
			{
				// A mask takes precedence over the behavior-based distributions.
				interactorWeightDistribution = new MaskedWeightDistribution(interactorBounds, interactor.MaskBounds, interactor.Mask, patternAreaRadius);
			}
			else if (activeBehaviors)
			{
				// Check special behavior modifiers and adjust score distribution over interactor accordingly. The distribution should not exceed the bounding box of the scored area.
				if (behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.Activatable))
				{
					interactorWeightDistribution = new VolcanoInteractorWeightDistribution(interactorBounds, patternAreaRadius);
				}
				else
				{
					interactorWeightDistribution = new FlatMinimumSizeAdjustingInteractorWeightDistribution(interactorBounds, patternAreaRadius);
				}
			}

			var isSolidWeightDistribution = interactorWeightDistribution.IsSolidWeightDistribution;

			// The adjusted box can extend scoring beyond the interactor rectangle, but it is
			// consulted only when the distribution reports that it will not affect scoring.
			interactorWeightDistribution.GetAdjustedBoundingBoxForScoring(out var adjustedScoredAreaBounds, out var adjustedBoundsWillNotAffectScoring);
			var adjustedScoredAreaLeft = adjustedScoredAreaBounds.X;
			var adjustedScoredAreaRight = adjustedScoredAreaBounds.Right;
			var adjustedScoredAreaTop = adjustedScoredAreaBounds.Y;
			var adjustedScoredAreaBottom = adjustedScoredAreaBounds.Bottom;

			var score = 0.0;
			// Cast to the concrete enumerator so that areas can be excluded during the walk.
			var weightedAreaEnumerator = (ExcludingLinkedListEnumerator<WeightedArea>)weightedAreas.GetEnumerator();

			while (weightedAreaEnumerator.MoveNext())
			{
				var weightedArea = weightedAreaEnumerator.Current;

				// Pattern area centers are offsets, so each is moved to the current gaze position.
				var globalPositionX = gazePointPos.X + weightedArea.Center.X;
				var globalPositionY = gazePointPos.Y + weightedArea.Center.Y;

				// The comparisons are strict, so an area centered exactly on an edge counts as
				// outside.
				var insideInteractorBounds = globalPositionX > interactorLeft && globalPositionX < interactorRight && globalPositionY > interactorTop && globalPositionY < interactorBottom;

				var checkPosition = insideInteractorBounds;
				if (!insideInteractorBounds && adjustedBoundsWillNotAffectScoring)
				{
					checkPosition = globalPositionX > adjustedScoredAreaLeft && globalPositionX < adjustedScoredAreaRight && globalPositionY > adjustedScoredAreaTop && globalPositionY < adjustedScoredAreaBottom;
				}

				if (!checkPosition)
					continue;

				if (!activeBehaviors)
				{
					// Behaviorless interactors score nothing themselves; areas inside them with
					// weight go to empty space at 0.4 and are removed so later interactors cannot
					// use them.
					if (insideInteractorBounds && (isSolidWeightDistribution || 0.0 < interactorWeightDistribution.SampleWeightAtPoint(globalPositionX, globalPositionY, insideInteractorBounds)))
					{
						// Remove when part of an empty space, so that it won't affect further scoring from smaller interactors lower in hierarchy.
						weightedAreaEnumerator.ExcludeCurrentFromFutureEnumerations();

						emptySpaceScore += weightedArea.WeightTimesArea * 0.4;
					}
				}
				else
				{
					// Weight is sampled even outside the rectangle, within the adjusted box, but
					// only a positive weight inside the rectangle claims the area.
					var currentWeight = interactorWeightDistribution.SampleWeightAtPoint(globalPositionX, globalPositionY, insideInteractorBounds);

					// The idea is to prioritise inner interactors over outer. The check is to decline scoring when gazepoint is not inside inner inter interactor, but is inside outer interactor
					if (insideInteractorBounds && currentWeight > 0.0)
						weightedAreaEnumerator.ExcludeCurrentFromFutureEnumerations();

					score += currentWeight * weightedArea.WeightTimesArea;
				}
			}

			// For example, a raw sum of 0.5 for an activatable interactor in activatable mode
			// becomes 0.75.
			return score * interactorScoreModifier;
		}

		protected override void DisposeManagedResources()
		{
			// Ends the pipelines before the base class releases its own resources.
			_disposableResources.Dispose();
			base.DisposeManagedResources();
		}

		/// <summary>
		/// Reads the flags live on each access; every check except IsEnabled also requires
		/// IsEnabled to be true.
		/// </summary>
		private class ImprovedInteractorSelectionStatus
		{
			private readonly IStateValueContainer<bool> _isEnabled;
			private readonly IStateValueContainer<bool> _checkForSnapshotChanges;
			private readonly IStateValueContainer<bool> _checkForMovingInteractors;
			private readonly IStateValueContainer<bool> _checkForFixationSpeed;
			private readonly IStateValueContainer<bool> _checkForSmoothPersuits;

			public ImprovedInteractorSelectionStatus(StateValueContainerClient stateValueContainerClient)
			{
				_isEnabled = stateValueContainerClient.GetContainer<bool>("global.improvedInteractorSelection.isEnabled");
				_checkForSnapshotChanges = stateValueContainerClient.GetContainer<bool>("global.improvedInteractorSelection.checkForSnapshotChanges");
				_checkForMovingInteractors = stateValueContainerClient.GetContainer<bool>("global.improvedInteractorSelection.checkForMovingInteractors");
				_checkForFixationSpeed = stateValueContainerClient.GetContainer<bool>("global.improvedInteractorSelection.checkForFixationSpeed");
				_checkForSmoothPersuits = stateValueContainerClient.GetContainer<bool>("global.improvedInteractorSelection.checkForSmoothPersuits");
			}

			public bool IsEnabled => _isEnabled.Value;

			public bool CheckForSnapshotChanges => _isEnabled.Value && _checkForSnapshotChanges.Value;
			public bool CheckForMovingInteractors => _isEnabled.Value && _checkForMovingInteractors.Value;
			public bool CheckForFixationSpeed => _isEnabled.Value && _checkForFixationSpeed.Value;
			public bool CheckForSmoothPersuits => _isEnabled.Value && _checkForSmoothPersuits.Value;
		}
	}
}
