/*
 * Holds one focus result: the focused interactor followed by its ancestors, the scored candidates
 * that produced it, and a timestamp. The values are read-only from outside.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.InteractorSelection;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
	class FocusedInteractors : ITimestampedData
	{
		public FocusedInteractors(IEnumerable<IInteractor> vertical, IEnumerable<ScoredInteractorCandidate> candidates = null, double timestamp = 0)
		{
			// Copied once into an array so Vertical and Focused stay stable. A null sequence
			// throws here.
			Vertical = vertical.ToArray();
			Candidates = candidates;
			Timestamp = timestamp;
		}

		public IInteractor[] Vertical { get; private set; }
		public double Timestamp { get; private set; }

		public IInteractor Focused
		{
			// First throws on an empty array, but FocusedInteractorsNode always supplies at least
			// one entry.
			get { return Vertical.First(); }
		}

		public IEnumerable<ScoredInteractorCandidate> Candidates { get; private set; }
	}
}
