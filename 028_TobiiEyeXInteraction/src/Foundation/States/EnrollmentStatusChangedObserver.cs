/*
 * Turns each notification on the face-id enrollment-status signal path into a parameterless
 * EnrollmentStatusUpdated event.
 */
using System;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
	public class EnrollmentStatusChangedObserver : IEnrollmentStatusChangedObserver
	{
		private readonly IContext _context;
		/// <summary>
		/// Zero means no registration; the constructor overwrites it with the ticket returned by
		/// the context.
		/// </summary>
		private int _ticket = 0;

		public event EventHandler EnrollmentStatusUpdated;

		public EnrollmentStatusChangedObserver(IContext context)
		{
			_context = context;
			_ticket = _context.RegisterStateChangedHandler("signal.faceid.enrollmentstatuschanged", (IAsyncData a) =>
			{
				// The payload is only disposed, never read.
				using (a)
				{
					EnrollmentStatusUpdated?.Invoke(this, EventArgs.Empty);
				}
			});
		}

		public void Dispose()
		{
			if (_ticket != 0)
			{
				_context.UnregisterStateChangedHandler(_ticket);
			}
		}
	}
}
