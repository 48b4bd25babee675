using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Represents the collection of interactors arranged in a tree hierarchy.
    /// </summary>
    public class Snapshot : InteractionObjectBase, ISnapshot, ICopyable<Snapshot>, ITimestampedData, IValidatable, IServerSpaceConvertable
    {
        #region Private members

        protected List<Interactor> _interactors;

        /// <summary>
        /// Create() and the other Create overloads fill both lists. The protected constructor
        /// leaves them null until a derived class sets them.
        /// </summary>
        protected List<string> _windowIds;
        #endregion

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        public double Timestamp { get; set; }

        /// <summary>
        /// Gets the interactors.
        /// </summary>
        /// <value>
        /// The interactors.
        /// </value>
        public IEnumerable<IInteractor> Interactors
        {
            get { return _interactors; }
        }

        public IEnumerable<string> WindowIds
        {
            get { return _windowIds; }
        }

        IBounds ISnapshot.Bounds
        {
            get { return Bounds; }
        }

        /// <summary>
        /// Gets or sets the bounds.
        /// </summary>
        /// <value>
        /// The bounds.
        /// </value>
        public Bounds Bounds { get; set; }
        #region Creation

        /// <summary>
        /// Creates the specified snapshot with no interactors.
        /// </summary>
        /// <param name="timestamp">The time stamp.</param>
        /// <param name="bounds">The screenBounds.</param>
        /// <param name="windowIds">The window ids.</param>
        /// <returns>An instance of <see cref="Snapshot" />.</returns>
        public static Snapshot Create(double timestamp, IBounds bounds, IEnumerable<string> windowIds)
        {
            return new Snapshot
                {
                    Timestamp = timestamp,
                    Bounds = bounds as Bounds ?? Bounds.Create(bounds),
                    _windowIds = new List<string>(windowIds),
                    _interactors = new List<Interactor>()
                };
        }

        /// <summary>
        /// Creates the specified snapshot.
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="bounds">The screen bounds.</param>
        /// <param name="interactors">The interactors.</param>
        /// <param name="windowIds">The window ids.</param>
        /// <returns>An instance of <see cref="Snapshot" />.</returns>
        public static Snapshot Create(double timestamp, IBounds bounds, IEnumerable<IInteractor> interactors, IEnumerable<string> windowIds)
        {
            return new Snapshot
                {
                    Timestamp = timestamp,
                    Bounds = bounds as Bounds ?? Bounds.Create(bounds),
                    _windowIds = new List<string>(windowIds),
                    _interactors = new List<Interactor>(interactors.Select(interactor => (interactor as Interactor) ?? Interactor.Create(interactor)))
                };
        }

        protected Snapshot()
        {
        }

        /// <summary>
        /// Creates a snapshot in an empty state.
        /// </summary>
        /// <returns>An instance of <see cref="Snapshot" />.</returns>
        public static Snapshot Create()
        {
            return new Snapshot
                {
                    _interactors = new List<Interactor>(),
                    _windowIds = new List<string>()
                };
        }

        /// <summary>
        /// Create and initializes a new instance of <see cref="Snapshot" /> containing the same data as the provided object.
        /// </summary>
        /// <param name="sourceBag">A property bag which should contain a timestamp, window ids, and interactors all in the correct format.</param>
        /// <returns>An instance of <see cref="Snapshot" />.</returns>
        public static Snapshot Create(IPropertyBag sourceBag)
        {
            var snapshot = Create();

            // A missing timestamp becomes negative infinity, the same value Default uses.
            snapshot.Timestamp = sourceBag.GetValueOrFallback("Timestamp", Double.NegativeInfinity);

            IProperty boundsProperty;
            // With no Bounds entry, Bounds stays null. Validate and ConvertToServerCoordinates
            // would then fail on it.
            if (sourceBag.TryGetProperty("Bounds", out boundsProperty))
            {
                snapshot.Bounds = Bounds.Create((IPropertyBag)boundsProperty.Value);
            }

            CloneWindowIds(sourceBag, snapshot);
            CloneInteractors(sourceBag, snapshot);

            var sourceProperties = sourceBag.GetProperties();

            //Timestamp, WindowIds, Interactors and Bounds may each be absent, so extras are looked for by name
            if (sourceProperties.All(prop => prop.Name == "WindowIds" || prop.Name == "Interactors" || prop.Name == "Bounds" || prop.Name == "Timestamp"))
            {
                return snapshot;
            }

            foreach (IProperty prop in sourceProperties.Where(prop => prop.Name != "WindowIds" && prop.Name != "Interactors" && prop.Name != "Bounds" && prop.Name != "Timestamp"))
            {
                snapshot.CreateProperty(prop.Name, prop.Value, prop.ValueType, prop.Attributes);
            }

            return snapshot;
        }

        public void ConvertToServerCoordinates(ISpaceChanger spaceChanger)
        {
            Bounds.ConvertToServerCoordinates(spaceChanger);

            //This is a performance hack. No API interactors contain a "_VW/" in the id. 
            var onlyNonApiInteractors = _interactors.Where(i => !i.Id.Contains("_VW/"));
            foreach (var interactor in onlyNonApiInteractors)
            {
                interactor.ConvertToServerCoordinates(spaceChanger);
            }
        }

        protected static void CloneWindowIds(IPropertyBag sourceBag, Snapshot snapshot)
        {
            IProperty windowIdsProperty;

            if (sourceBag.TryGetProperty("WindowIds", out windowIdsProperty))
            {
                // Replaces the list with a new one after WindowIdFixupUtil.Fix. A null value fails
                // on the cast or inside Fix.
                snapshot._windowIds = WindowIdFixupUtil.Fix(((IEnumerable)windowIdsProperty.Value).Cast<string>()).ToList();
            }
        }

        protected static void CloneInteractors(IPropertyBag sourceBag, Snapshot snapshot)
        {
            IProperty interactorsProperty;

            if (sourceBag.TryGetProperty("Interactors", out interactorsProperty))
            {
                foreach (var interactorObject in (IEnumerable)interactorsProperty.Value)
                {
                    // Each element must be a property bag and is appended to any interactors
                    // already present.
                    var interactor = Interactor.Create((IPropertyBag)interactorObject);
                    snapshot.AddInteractor(interactor);
                }
            }
        }
        #endregion

        /// <summary>
        /// Ensures that the window ids in the snapshot are the specified list of window ids.
        /// </summary>
        /// <param name="windowIds">The window ids.</param>
        public void SetWindowIds(IEnumerable<string> windowIds)
        {
            // The && binds tighter than ||, so with equal counts the list is replaced only when
            // each side has an id missing from the other. Equal lists are left untouched.
            if ((_windowIds.Count() != windowIds.Count()) ||
                _windowIds.Except(windowIds).Any() &&
                windowIds.Except(_windowIds).Any())
            {
                _windowIds.Clear();
                _windowIds.AddRange(windowIds);
            }
        }

        /// <summary>
        /// Clears the interactors.
        /// </summary>
        public void ClearInteractors()
        {
            _interactors.Clear();
        }

        /// <summary>
        /// Adds an interactor to the set of interactors.
        /// </summary>
        /// <param name="interactor">The interactor.</param>
        public void AddInteractor(Interactor interactor)
        {
            _interactors.Add(interactor);
        }

        /// <summary>
        /// Adds an interactor to the set of interactors.
        /// </summary>
        /// <param name="interactor">The interactor.</param>
        public void AddInteractor(IInteractor interactor)
        {
            _interactors.Add(interactor as Interactor ?? Interactor.Create(interactor));
        }

        /// <summary>
        /// Adds a collection of interactor to the set of interactors.
        /// </summary>
        /// <param name="interactors">The interactors.</param>
        public void AddInteractors(IEnumerable<Interactor> interactors)
        {
            _interactors.AddRange(interactors);
        }

        /// <summary>
        /// Adds a collection of interactor to the set of interactors.
        /// </summary>
        /// <param name="interactors">The interactors.</param>
        public void AddInteractors(IEnumerable<IInteractor> interactors)
        {
            foreach (var interactor in interactors)
            {
                AddInteractor(interactor);
            }
        }

        /// <summary>
        /// Provides a default snapshot, containing neither interactors or windows ids.
        /// </summary>
        public static Snapshot Default = new Snapshot
        {
            Timestamp = Double.NegativeInfinity,
            Bounds = Bounds.Empty,
            _windowIds = new List<string>(0),
            _interactors = new List<Interactor>(0)
        };

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <exception cref="InvalidSnapshotException">
        /// Iff the <see cref="Snapshot" /> is not in a valid state.
        /// </exception>
        public void Validate()
        {
            try
            {
                // A snapshot with no window ids is invalid even when it has no interactors.
                if (!WindowIds.Any())
                {
                    throw new InvalidSnapshotException("No window id in snapshot");
                }

                InteractorTree.ValidateInteractors(Interactors);

                var allInteractorWindowIds = Interactors.Select(interactor => interactor.WindowId).ToList();

                // Every interactor's window id must appear in WindowIds; window ids without
                // interactors are allowed.
                if (allInteractorWindowIds.Except(WindowIds).Any())
                {
                    throw new InvalidSnapshotException("Interactor window IDs missing from snapshot window ID list");
                }

                InteractorTree.FindCircularParentIdReferences(Interactors);
                // Bounds are validated only when they implement IValidatable.
                Bounds.As((IValidatable v) => v.Validate());
            }
            catch (InvalidSnapshotException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new InvalidSnapshotException(e.Message, e);
            }
        }

        /// <summary>
        /// Creates an object with copies of this object's internal values.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public Snapshot CreateDeepCopy()
        {
            var copy = new Snapshot
                {
                    Timestamp = Timestamp,
                    _windowIds = _windowIds.ToList()
                };

            if (Bounds != null)
            {
                copy.Bounds = Bounds.CreateDeepCopy();
            }

            // With no interactors, the copy gets an empty list, so its Interactors
            // property returns an empty sequence.
            if (Interactors.Any())
            {
                copy._interactors = _interactors.Select(interactor => interactor.CreateDeepCopy()).ToList();
            }
            else
            {
                copy._interactors = new List<Interactor>();
            }

            if (ExtraProperties != null)
            {
                var copyCopy = (InteractionObjectBase)copy;
                CopyExtraProperties(ref copyCopy);
            }

            return copy;
        }

        /// <summary>
        /// Creates an object with copies of this object's internal values.
        /// </summary>
        /// <returns>
        /// A deep copy of this object.
        /// </returns>
        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        /// <summary>
        /// Ensures the properties.
        /// </summary>
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        public void ExplicitEnsureProperties(Dictionary<string, IProperty> properties)
        {
            // Swaps in an externally built property dictionary.
            Properties = properties;
        }

        public PropertyCollection<Snapshot> EnsureFuncProperties()
        {
            var properties = new PropertyCollection<Snapshot>
                {
                    InteractionObject = this
                };

            properties.Properties = new Dictionary<string, IProperty>
                        {
                            {
                                "Timestamp",
                                new FuncProperty<Snapshot, double>(
                                    "Timestamp",
                                    snapshot => snapshot.Timestamp,
                                    (snapshot, value) => snapshot.Timestamp = value)
                                    {
                                        PropertyCollection = properties
                                    }
                                    },
                            {
                                "WindowIds",
                                new FuncProperty<Snapshot, IEnumerable<string>>(
                                    "WindowIds",
                                    snapshot => snapshot._windowIds,
                                    (snapshot, value) => snapshot._windowIds = value.ToList())
                                    {
                                        PropertyCollection = properties
                                    }
                                    },
                            {
                                "Interactors",
                                new FuncProperty<Snapshot, IEnumerable<IInteractor>>(
                                    "Interactors",
                                    snapshot => snapshot.Interactors,
                                    (snapshot, value) => snapshot._interactors = value.Select(interactor => (interactor as Interactor) ?? Interactor.Create(interactor)).ToList())
                                    {
                                        PropertyCollection = properties
                                    }
                                    },
                            {
                                "Bounds",
                                new FuncProperty<Snapshot, Bounds>(
                                    "Bounds",
                                    snapshot => snapshot.Bounds,
                                    (snapshot, value) => snapshot.Bounds = value)
                                    {
                                        PropertyCollection = properties
                                    }
                                    }
                        };

            return properties;
        }
    }
}
