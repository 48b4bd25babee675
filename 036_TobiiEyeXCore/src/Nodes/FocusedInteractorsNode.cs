/*
 * For each snapshot with a focused interactor id, builds the focused interactor's chain of
 * ancestors and emits it as FocusedInteractors. The chain is found by following parent ids through
 * the snapshot's interactors until the root marker is reached. The Rx subscription is held in a
 * composite disposable that is released when the node is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using IInteractor = Tobii.EyeX.Framework.IInteractor;
using Interactor = Tobii.EyeX.Foundation.Interactor;

namespace Tobii.EyeX.Core.Nodes
{
	class FocusedInteractorsNode : RxPropagatorNode<TimestampedSnapshotWithGazeFocus, FocusedInteractors>
	{
		private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

		public FocusedInteractorsNode(bool moreThanOneLink) : base(moreThanOneLink)
		{
			InputObservable.Select(snapshotAndWinner =>
			{
				// Indexes the snapshot by id. ToDictionary throws if two interactors share an id.
				Dictionary<string, IInteractor> allInteractorsById = snapshotAndWinner.Snapshot.Interactors.ToList().ToDictionary(interactor => interactor.Id);

				string focusedInteractorId = snapshotAndWinner.FocusedInteractorId;

				var vertical = new List<IInteractor>();
				// A missing id, or one absent from the snapshot, yields Interactor.Default as the
				// only entry, so the vertical is never empty.
				if (string.IsNullOrEmpty(focusedInteractorId) || !allInteractorsById.ContainsKey(focusedInteractorId))
				{
					vertical.Add(Interactor.Default);
				}
				else
				{
					IInteractor focused = allInteractorsById[focusedInteractorId];
					vertical.Add(focused);
					string currentParentId = focused.ParentId;

					// Walks upward until the parent id is "_RootId". For example, focused C with
					// parent B, B with parent A, and A with parent "_RootId" gives [C, B, A]. A
					// parent id not present in the snapshot throws KeyNotFoundException.
					while (currentParentId != "_RootId")
					{
						var parent = allInteractorsById[currentParentId];
						vertical.Add(parent);
						currentParentId = parent.ParentId;
					}
				}

				return new FocusedInteractors(vertical, snapshotAndWinner.Candidates, snapshotAndWinner.Timestamp);
			}).Subscribe(OutputObserver).AddToDisposable(_disposableResources);
		}

		protected override void DisposeManagedResources()
		{
			_disposableResources.Dispose();
			base.DisposeManagedResources();
		}
	}
}
