/*
 * Tracks which interactor the engine reports as focused and when focus was last gained or lost,
 * and can ask the engine to activate an interactor. ExtractValue parses each focused-interactor
 * signal. A complete gained-focus signal stores a new SimpleInteractor and stamps the gain time,
 * while an incomplete or lost-focus signal stamps the loss time and yields Invalid. IsOld and
 * GetHighlightBounds read this shared state, so they reflect the last signal parsed.
 */
using System.Windows;
using Tobii.EyeX.Interaction.Foundation.Extensions;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Foundation.States
{
	public class FocusedInteractorStateObserver : EngineStateObserver<SimpleInteractor>
	{
		private readonly ITimestamper _timestamper;
		private readonly IContext _context;

		private double _lostFocus;
		/// <summary>
		/// Starts at -2000 ms while the loss time starts at 0, so before any signal the loss
		/// already counts as later than the gain.
		/// </summary>
		private double _gainedFocus = -2000;
		/// <summary>
		/// A placeholder with empty bounds, so GetHighlightBounds has a value to return before the
		/// first gain.
		/// </summary>
		private SimpleInteractor _lastFocused = new SimpleInteractor(Rectangle.Empty, new Thickness(), FocusType.NoFocus);

		private const string FocusedInteractorChangedPath = "signal.focusedInteractor.focusedInteractor";
		private const string ActivateInteractorPath = "signal.activateInteractor";

		public FocusedInteractorStateObserver(IContext context, ITimestamper timestamper)
		  : base(context, FocusedInteractorChangedPath)
		{
			_context = context;
			_timestamper = timestamper;
		}

		protected override EngineStateValue<SimpleInteractor> ExtractValue(StateBag focusedInteractorStageBag)
		{
			// Bags from any other path are rejected without touching either timestamp.
			if (focusedInteractorStageBag.StatePath != FocusedInteractorChangedPath)
			{
				return EngineStateValue<SimpleInteractor>.Invalid;
			}

			if (!focusedInteractorStageBag.TryGetStateValue<bool>("GainedFocus", out var gainedFocus))
			{
				_lostFocus = _timestamper.GetTimestampMs();
				return EngineStateValue<SimpleInteractor>.Invalid;
			}

			if (!focusedInteractorStageBag.TryGetStateValue<string>("Interactor.Id", out var interactorId))
			{
				_lostFocus = _timestamper.GetTimestampMs();
				return EngineStateValue<SimpleInteractor>.Invalid;
			}

			if (!focusedInteractorStageBag.TryGetStateValue<Rectangle>("Interactor.Bounds.Data", out var interactorBoundsClientCoordinates))
			{
				_lostFocus = _timestamper.GetTimestampMs();
				return EngineStateValue<SimpleInteractor>.Invalid;
			}

			if (!gainedFocus)
			{
				_lostFocus = _timestamper.GetTimestampMs();
				return EngineStateValue<SimpleInteractor>.Invalid;
			}

			_gainedFocus = _timestamper.GetTimestampMs();

			_lastFocused = new SimpleInteractor(interactorBoundsClientCoordinates, new Thickness(), FocusType.NoFocus, interactorId);

			return new EngineStateValue<SimpleInteractor>(_lastFocused);
		}

		public bool IsOld()
		{
			// True only when the latest loss is newer than the latest gain and the timestamper's
			// DeltaTime since that loss exceeds 300 ms.
			return _lostFocus > _gainedFocus && _timestamper.DeltaTime(_lostFocus) > 300;
		}

		public Rectangle GetHighlightBounds()
		{
			return _lastFocused.HighlightBounds;
		}

		public bool TryActivateInteractor(string interactorId)
		{
			// No interactorId, nothing to do
			if (interactorId == null)
			{
				return false;
			}

			// The write is not awaited, so true only means a request was sent.
			_context.SetStateAsync(ActivateInteractorPath, interactorId);
			return true;
		}
	}
}
