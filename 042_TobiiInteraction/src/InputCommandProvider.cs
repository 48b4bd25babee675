namespace Tobii.Interaction {
	using Framework;

	using Model;

	/// <summary>
	/// Provides commands about fundamental input actions.
	/// </summary>
	public sealed class InputCommandProvider {
		/// <summary>
		/// Only assigned here, so every command is built from the context this provider was created
		/// with.
		/// </summary>
		readonly Context _context;

		internal InputCommandProvider(Context context) {
			_context = context;
		}

		/// <summary>
		/// Sends an activation command to the service, which will trigger an interactor to activate.
		/// </summary>
		public void SendActivation() {
			Execute(ActionType.Activate);
		}

		/// <summary>
		/// Sends an activation command to the service, which toggles activation mode on.
		/// </summary>
		public void SendActivationModeOn() {
			Execute(ActionType.ActivationModeOn);
		}

		/// <summary>
		/// Sends an activation command to the service, which toggles activation mode off.
		/// </summary>
		public void SendActivationModeOff() {
			Execute(ActionType.ActivationModeOff);
		}

		/// <summary>
		/// Sends an panning command to the service, which will trigger an interactor to pan.
		/// Usually paired with another command to end panning.
		/// </summary>
		public void SendPanningBegin() {
			Execute(ActionType.PanningBegin);
		}

		/// <summary>
		/// Sends an panning command to the service, which will trigger an interactor to pan.
		/// Usually paired with another command to begin panning.
		/// </summary>
		public void SendPanningEnd() {
			Execute(ActionType.PanningEnd);
		}

		/// <summary>
		/// Sends an panning command to the service, which will trigger an interactor to pan.
		/// </summary>
		public void SendPanningStep() {
			Execute(ActionType.PanningStep);
		}

		/// <summary>
		/// Sends a zoom in command to the service, which will trigger an interactor to zoom in.
		/// </summary>
		public void SendZoomIn() {
			Execute(ActionType.ZoomIn);
		}

		/// <summary>
		/// Sends a zoom out command to the service, which will trigger an interactor to zoom out.
		/// </summary>
		public void SendZoomOut() {
			Execute(ActionType.ZoomOut);
		}

		/// <summary>
		/// Blocks the calling thread until the service call finishes, so each Send method returns
		/// only after its command has been executed; a failure surfaces from Wait as an
		/// AggregateException.
		/// </summary>
		void Execute(ActionType type) {
			_context.CreateActionCommand(type).ExecuteAsync().Wait();
		}
	}
}
