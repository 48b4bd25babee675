/*
 * Implements IMessageSerializer with the binary property bag format. Each serialize and
 * deserialize call is counted in the supplied instrumentation before the work is done.
 */
namespace Tobii.EyeX.Brokering.Serializers
{
    using System;
    using System.IO;

    using Common;
    using Common.PropertyBag;

    public class BinaryMessageSerializer : IMessageSerializer
    {
        #region Private Members ###################################################################

        private readonly IInstrumentation _instrumentation;
        /// <summary>
        /// Passed to every Deserialize call. Unlike the instrumentation, it is not checked for null
        /// here.
        /// </summary>
        private readonly string[] _literals;

        #endregion

        #region Constructors, Initializers & Destructors ##########################################

        public BinaryMessageSerializer(string[] literals, IInstrumentation instrumentation)
        {
            if (instrumentation == null)
            {
                throw new ArgumentNullException("instrumentation");
            }

            _literals = literals;
            _instrumentation = instrumentation;
        }

        #endregion

        #region Public Methods & Events ###########################################################

        #region Events & Delegates

        #endregion

        #region Methods

        public void Serialize(Stream targetStream, IPropertyBag message)
        {
            // The counter rises even when the serialization below then throws.
            _instrumentation.Increment(CounterEnum.MessageSerializers, 1);
            BinaryPropertyBagSerializer.Serialize(message, targetStream, true);
        }

        public IPropertyBag Deserialize(Stream sourceStream)
        {
            _instrumentation.Increment(CounterEnum.MessageDeserializers, 1);
            return BinaryPropertyBagSerializer.Deserialize(sourceStream, _literals);
        }

        #endregion

        #endregion
    }
}
