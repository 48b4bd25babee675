using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Describes the context in which a request has been issued.
    /// </summary>
    public class Query : InteractionObjectBase, IQuery, ICopyable<Query>
    {
        #region IQuery Members

        IBounds IQuery.Bounds
        {
            get { return Bounds; }
        }

        #endregion

        /// <summary>
        /// Creates a query out of specified screenBounds.
        /// </summary>
        /// <param name="boundsRect">The screenBounds rectangle.</param>
        /// <param name="processId">process id of the application making the query request.</param>
        /// <param name="windowIds">window ids of the under cursor window if specified.</param>
        /// <returns>A new query instance.</returns>
        public static Query Create(Rectangle boundsRect, string processId = null, IEnumerable<string> windowIds = null)
        {
            // The rectangle is converted to rectangular Bounds; a null processId and null
            // windowIds are stored as given.
            return new Query
                {
                    Bounds = Bounds.CreateRectangular(boundsRect),
                    ProcessId = processId,
                    WindowIds = windowIds
                };
        }

        /// <summary>
        /// Creates the specified query.
        /// </summary>
        /// <param name="bounds">The screenBounds to apply to the query.</param>
        /// <param name="processId">The id of the calling process.</param>
        /// <param name="windowIds">The window ids of the under cursor window if specified.</param>
        public static Query Create(Bounds bounds, string processId = null, IEnumerable<string> windowIds = null)
        {
            return new Query
            {
                Bounds = bounds,
                ProcessId = processId,
                WindowIds = windowIds
            };
        }

        /// <summary>
        /// Creates a new instance of <see cref="Query" /> based on the specified <see cref="IPropertyBag" />.
        /// </summary>
        /// <param name="sourceBag">The source bag.</param>
        /// <returns>An initialized instance of <see cref="Query" />.</returns>
        public static Query Create(IPropertyBag sourceBag)
        {
            var query = Create();
            // Counts the three required properties (ProcessId, Bounds, WindowIds) and drops by one
            // for each one that is missing. The result is the number of source entries that are
            // not extras.
            var foundCount = 3;

            // Process obligatory properties first...
            query.ProcessId = sourceBag.GetValueOrFallback("ProcessId", (Func<string>)(() => { foundCount--; return string.Empty; }));

            IProperty boundsProperty;
            if (sourceBag.TryGetProperty("Bounds", out boundsProperty))
            {
                // The Bounds value must itself be a property bag, otherwise the cast throws.
                query.Bounds = Bounds.Create((IPropertyBag)boundsProperty.Value);
            }
            else
            {
                foundCount--;
                query.Bounds = Bounds.Empty;
            }

            IProperty windowIdsProperty;
            if (sourceBag.TryGetProperty("WindowIds", out windowIdsProperty))
            {
                if (windowIdsProperty.Value != null)
                {
                    // Cast is deferred, so an element that is not a string only throws when
                    // WindowIds is enumerated.
                    query.WindowIds = ((IEnumerable)windowIdsProperty.Value).Cast<string>();
                }
                else
                {
                    // A WindowIds property that is present but null is stored as an empty list,
                    // not as null.
                    query.WindowIds = new List<string>();
                }
            }
            else
            {
                foundCount--;
                query.WindowIds = new List<string>();
            }

            // ...then expand all the other properties
            var sourceProperties = sourceBag.GetProperties();

            // Extras exist only when the source holds more entries than the required ones found.
            // Example: ProcessId and Bounds present, WindowIds absent gives foundCount 2, so 3
            // entries means one extra.
            if (sourceProperties.Length > foundCount)
            {
                foreach (IProperty prop in sourceProperties.Where(prop => prop.Name != "ProcessId" && prop.Name != "Bounds" && prop.Name != "WindowIds"))
                {
                    query.CreateProperty(prop.Name, prop.Value, prop.ValueType, prop.Attributes);
                }
            }

            return query;
        }

        /// <summary>
        /// Creates an empty instance of <see cref="Query" />.
        /// </summary>
        /// <returns>An instance of <see cref="Query" />.</returns>
        public static Query Create()
        {
            return new Query();
        }

        /// <summary>
        /// Creates an object with copies of this object's internal values.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public Query CreateDeepCopy()
        {
            // Only Bounds is deep-copied; the copy shares the same WindowIds enumerable instance.
            // This throws if Bounds is null.
            var copy = new Query
            {
                Bounds = Bounds.CreateDeepCopy(),
                ProcessId = ProcessId,
                WindowIds = WindowIds
            };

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

        private PropertyCollection<Query> EnsureFuncProperties()
        {
            var properties = new PropertyCollection<Query>
                {
                    InteractionObject = this
                };

            // The three built-in properties read and write the fields of this instance through
            // delegates, not through reflection.
            properties.Properties = new Dictionary<string, IProperty>
                        {
                            {
                                "ProcessId",
                                new FuncProperty<Query, string>("ProcessId",
                                                                  query => query.ProcessId,
                                                                  (query, value) => query.ProcessId = value)
                                    {
                                        PropertyCollection = properties
                                    }
                                },
                            {
                                "WindowIds",
                                new FuncProperty<Query, IEnumerable<string>>("WindowIds",
                                                                  query => query.WindowIds,
                                                                  (query, value) => query.WindowIds = value)
                                    {
                                        PropertyCollection = properties
                                    }
                                },
                            {
                                "Bounds",
                                new FuncProperty<Query, Bounds>("Bounds",
                                                                query => query.Bounds,
                                                                (query, value) => query.Bounds = value)
                                    {
                                        PropertyCollection = properties
                                    }
                                },
                        };

            return properties;
        }

        /// <summary>
        /// Gets or sets the screenBounds.
        /// </summary>
        public Bounds Bounds { get; set; }

        /// <summary>
        /// Gets or sets id of the calling process.
        /// </summary>
        public string ProcessId { get; set; }

        /// <summary>
        /// Gets or sets the window ids of the under cursor window .
        /// </summary>
        public IEnumerable<string> WindowIds { get; set; }
    }
}
