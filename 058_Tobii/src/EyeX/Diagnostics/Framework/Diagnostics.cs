/*
 * Packages diagnostic data as a kind tag plus a byte array that holds a binary-serialized property
 * bag. The GetContentAs methods of DiagnosticsData2 deserialize that bag back into a QueryInfo,
 * Snapshot or PointCacheImageData. Its Create overloads build instances from an object (converted
 * to a bag and serialized), from raw bytes, or from an incoming property bag, and any unrecognised
 * bag entries are kept as extra properties. QueryInfo follows the same pattern for a query and its
 * kind. Both types expose their fields to the InteractionObjectBase machinery through FuncProperty
 * accessors, and their deep copies duplicate the content and the extra properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Foundation;
using System.Threading.Tasks;

namespace Tobii.EyeX.Diagnostics.Framework
{
    // General interface used to support diagnostic capabilities
    public interface IShotgunInfoProvider
    {
        Task<PointCacheImageData> GetPointCacheImage();
    }

    // General interface used to support diagnostic capabilities
    public interface IWorldInfoProvider
    {
        event EventHandler<QueryInfoEventArgs> Query2;

        Task<ISnapshot> GetSnapshot(Rectangle bounds);

        IInteractor FindInteractorById(String id);
    }

    public class QueryInfoEventArgs
    {
        /// <summary>
        /// Pairs a query with whether it is the original or the inflated one, mirroring the two
        /// fields QueryInfo carries.
        /// </summary>
        public IQuery Query { get; set; }
        public QueryType QueryType { get; set; }
    }

    /// <summary>
    /// GetContentAsPointCacheImageData fills this from the Width, Height and Data entries of a
    /// content bag.
    /// </summary>
    public class PointCacheImageData
    {
        public ulong[] Data { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    // Type of data represented by an DiagnosticsData instance
    // The names its users spell the values with (engine broker, world-model viewer) are aliases of the same values.
    public enum DiagnosticsDataType
    {
        WorldUpdated = 1,
        GetSnapshot = 2,
        Query = 3,
        GetPointCache = 4,

        /// <summary>
        /// Aliases share the numeric value of their target, so they compare equal. A switch cannot
        /// have case labels for both a name and its alias, because that is a duplicate-label
        /// compile error.
        /// </summary>
        WorldUpdate = WorldUpdated,
        WorldModelUpdated = WorldUpdated,
        WorldSnapshot = GetSnapshot,
        Snapshot = GetSnapshot,
        QueryInfo = Query,
        PointCache = GetPointCache,
        PointCacheImage = GetPointCache
    }

    public class DiagnosticsData2 :
        InteractionObjectBase, ICopyable<DiagnosticsData2>
    {
        // DataType
        public DiagnosticsDataType DataType { get; set; }

        // Content of the data, serialized as a binary property bag
        public byte[] Content { get; set; }

        public IPropertyBag GetContentAsBag()
        {
            // The whole Content array is deserialized on every call, so each GetContentAs method
            // parses it again rather than reusing an earlier result.
            return BinaryPropertyBagSerializer.Deserialize(Content, null);
        }

        public QueryInfo GetContentAsQueryInfo()
        {
            return QueryInfo.Create(GetContentAsBag());
        }

        public Snapshot GetContentAsSnapshot()
        {
            return Snapshot.Create(GetContentAsBag());
        }

        public PointCacheImageData GetContentAsPointCacheImageData()
        {
            var bag = GetContentAsBag();

            var imageData = new PointCacheImageData();
            imageData.Width = bag.GetValue<int>("Width");
            imageData.Height = bag.GetValue<int>("Height");

            // The bag stores the pixels as untyped objects. Each element is unboxed below, and
            // unboxing only succeeds if the boxed value is exactly a ulong; a boxed int or long
            // throws InvalidCastException.
            var data = bag.GetValue<object[]>("Data");
            List<UInt64> pixelList = new List<ulong>();

            foreach(var pixel in data)
            {
                pixelList.Add((ulong)pixel);
            }

            imageData.Data = pixelList.ToArray();

            return imageData;
        }


        // Create a new DiagnosticsData instance
        public static DiagnosticsData2 Create(
            DiagnosticsDataType dataType,
            Object content = null)
        {
            var data = new DiagnosticsData2();
            data.DataType = dataType;

            // Serialize the content as a binary property bag
            if (content != null)
            {
                // ToArray on the MemoryStream copies its entire buffer regardless of the stream
                // position. The cast requires the serializer to return a MemoryStream. When
                // content is null this block is skipped and Content stays null.
                var stream = BinaryPropertyBagSerializer
                    .Serialize(ObjectExtensions.ToPropertyBag(content));
                data.Content = ((System.IO.MemoryStream)stream).ToArray();
            }

            return data;
        }

        public static DiagnosticsData2 Create(
            DiagnosticsDataType dataType,
            byte[] content)
        {
            var data = new DiagnosticsData2();
            data.DataType = dataType;
            data.Content = content;
            return data;
        }

        public static DiagnosticsData2 Create(IPropertyBag sourceBag)
        {
            var data = DiagnosticsData2.Create();
            // Counts the two known entries, DataType and Content. The fallback lowers the count
            // when Content is absent, so the length check below detects extra entries either way.
            // For example, a bag holding DataType, Content and Source has 3 entries, 3 > 2, so
            // Source is copied; a bag holding DataType and Source gives 2 > 1, so Source is
            // copied.
            var foundCount = 2;

            data.DataType = sourceBag.GetValue<DiagnosticsDataType>("DataType");
            data.Content = sourceBag.GetValueOrFallback<byte[]>("Content", () =>
            {
                --foundCount;
                return null;
            });

            var props = sourceBag.GetProperties();
            if (props.Length > foundCount)
            {
                // Copies every unrecognised entry with its value type and attributes as an extra
                // property, so it survives a round trip.
                foreach (var prop in props.Where(prop => prop.Name != "DataType" && prop.Name != "Content"))
                    data.CreateProperty(prop.Name, prop.Value, prop.ValueType, prop.Attributes);
            }

            return data;
        }

        public static DiagnosticsData2 Create()
        {
            return new DiagnosticsData2();
        }

        public DiagnosticsData2 CreateDeepCopy()
        {
            var copy = new DiagnosticsData2();
            {
                copy.DataType = this.DataType;
                // ToArray produces a new array, so the copy never shares a byte buffer with the
                // original.
                copy.Content = Content != null
                    ? Content.ToArray()
                    : null;

                if (ExtraProperties != null)
                {
                    // A ref argument must match the parameter type exactly, so the copy is passed
                    // through a local typed as InteractionObjectBase.
                    InteractionObjectBase copyTmp = copy;
                    this.CopyExtraProperties(ref copyTmp);
                }
            }

            return copy;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        // Generic method used to register properties for this Type
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            // Builds a fresh property collection bound to this instance on each call.
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<DiagnosticsData2> EnsureFuncProperties()
        {
            var funcProps = new PropertyCollection<DiagnosticsData2> { InteractionObject = this };

            // The property names DataType and Content match the keys that Create(IPropertyBag)
            // reads, so a bag produced from these properties can be turned back into a
            // DiagnosticsData2.
            funcProps.Properties = new Dictionary<string, IProperty>
            {
                {
                    "DataType", new FuncProperty<DiagnosticsData2, DiagnosticsDataType>(
                        "DataType",
                        data => data.DataType,
                        (data, value) => data.DataType = value)
                    { PropertyCollection = funcProps }
                },
                {
                    "Content", new FuncProperty<DiagnosticsData2, Byte[]>(
                        "Content",
                        data => data.Content,
                        (data, value) => data.Content = value)
                    { PropertyCollection = funcProps }
                }
            };

            return funcProps;
        }
    }

    public class QueryInfo :
        InteractionObjectBase, ICopyable<QueryInfo>
    {
        public Query Query { get; set; }
        public QueryType QueryType { get; set; }

        public static QueryInfo Create(
            Query query,
            QueryType queryType)
        {
            return new QueryInfo()
            {
                Query = query,
                QueryType = queryType
            };
        }

        public static QueryInfo Create(IPropertyBag sourceBag)
        {
            var queryType = sourceBag.GetValue<QueryType>("QueryType");
            // The query arrives as a nested property bag and is rebuilt through Query.Create.
            var query = Query.Create(sourceBag.GetValue<IPropertyBag>("Query"));

            var queryInfo = new QueryInfo()
            {
                QueryType = queryType,
                Query = query
            };

            var props = sourceBag.GetProperties();
            // The threshold of 2 assumes that both QueryType and Query are present, which the
            // GetValue calls above rely on.
            if (props.Length > 2)
            {
                foreach (var prop in props.Where(prop => prop.Name != "QueryType" && prop.Name != "Query"))
                    queryInfo.CreateProperty(prop.Name, prop.Value, prop.ValueType, prop.Attributes);
            }

            return queryInfo;
        }

        public QueryInfo CreateDeepCopy()
        {
            var copy = new QueryInfo()
            {
                Query = this.Query.CreateDeepCopy(),
                QueryType = this.QueryType
            };

            if (ExtraProperties != null)
            {
                InteractionObjectBase copyTmp = copy;
                CopyExtraProperties(ref copyTmp);
            }

            return copy;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        // Generic method used to register properties for this Type
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<QueryInfo> EnsureFuncProperties()
        {
            // The getters and setters read and write QueryType and Query on the QueryInfo passed
            // in, while the collection itself is bound to this instance.
            var funcProps = new PropertyCollection<QueryInfo> { InteractionObject = this };

            funcProps.Properties = new Dictionary<string, IProperty>
            {
                {
                    "BehaviorType", new FuncProperty<QueryInfo, QueryType>(
                        "QueryType",
                        queryInfo => queryInfo.QueryType,
                        (queryInfo, value) => queryInfo.QueryType = value)
                    { PropertyCollection = funcProps }
                },
                {
                    "Data", new FuncProperty<QueryInfo, Query>(
                        "Query",
                        queryInfo => queryInfo.Query,
                        (queryInfo, value) => queryInfo.Query = value)
                    { PropertyCollection = funcProps }
                }
            };

            return funcProps;
        }
    }

    // The original query is the one received (a gaze-aware query), the inflated one is forwarded to build a
    // snapshot: the names the world manager and the world-model viewer use are aliases of the same values.
    public enum QueryType
    {
        /// <summary>
        /// Original is 0 and Inflated is 1, because no explicit values are given.
        /// </summary>
        Original,
        Inflated,

        /// <summary>
        /// As with DiagnosticsDataType, each alias equals its target, so Received, GazeAware and
        /// Original are the same value, and Forwarded, Snapshot and Inflated are the same value.
        /// </summary>
        Received = Original,
        GazeAware = Original,
        Forwarded = Inflated,
        Snapshot = Inflated
    }
}
