/*
 * Models the envelope sent over a client connection: a Message holds a MessageHeader and a body,
 * and each type writes itself into a property bag under fixed keys. The header carries the message
 * type, a process id and free-form metadata. Examples are an OrderedMessageHeaderMetadata serial
 * number for notifications, or a bag holding a request id for callback responses.
 * MessageReceivedEventArgs carries one received message, which is a Stream in ClientBase.
 */
namespace Tobii.EyeX.Brokering.MessageModel {
    using System;
    using Common.PropertyBag;
    using Tobii.EyeX.Common;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;

    public class Message : IPropertyBagConvertible {
        #region Constructors, Initializers & Destructors ##########################################
        /// <summary>
        /// Uses an empty process id.
        /// </summary>
        public Message(Tobii.Interaction.Framework.MessageType type, object body, object metadata = null) : this(type, "", body, metadata) {

        }
        public Message(Tobii.Interaction.Framework.MessageType type, string processId, object body, object metadata = null) {
            // A null body is refused with a plain Exception, so every message carries a Body
            // entry.
            if(body == null) {
                throw new Exception("Message body may not be null");
            }

            Header = new MessageHeader(type, processId, metadata);
            Body = body;
        }
        #endregion

        #region Properties ########################################################################
        public MessageHeader Header { get; private set; }

        public object Body { get; private set; }
        #endregion

        #region Public Methods & Events ###########################################################
        public IPropertyBag ConvertToPropertyBag() {
            var propertyBag = new PropertyBagBuilder();
            // The header goes in under "Header", the same key DeserializeMessage reads back from
            // received messages.
            propertyBag.Add("Header", Header);
            propertyBag.Add("Body", Body);

            return propertyBag.Build();
        }
        #endregion
    }

    public class MessageHeader : IPropertyBagConvertible {
        #region Constructors, Initializers & Destructors ##########################################
        public MessageHeader(Tobii.Interaction.Framework.MessageType type, string processId, object metadata) {
            MessageType = type;
            ProcessId = processId;
            Metadata = metadata;
        }
        #endregion
        #region Properties ########################################################################

        /// <summary>
        /// The attribute names match the keys written in ConvertToPropertyBag.
        /// </summary>
        [ReflectingPropertyNameAttribute("MessageType")]
        public Tobii.Interaction.Framework.MessageType MessageType { get; set; }

        [ReflectingPropertyNameAttribute("ProcessId")]
        public string ProcessId { get; set; }

        /// <summary>
        /// May be null, since Message passes null when no metadata is given.
        /// </summary>
        [ReflectingPropertyNameAttribute("Metadata")]
        public object Metadata { get; set; }


        #endregion

        #region Public Methods & Events ###########################################################
        public IPropertyBag ConvertToPropertyBag() {
            var propertyBag = new PropertyBagBuilder();
            propertyBag.Add("MessageType", MessageType);
            propertyBag.Add("ProcessId", ProcessId);
            propertyBag.Add("Metadata", Metadata);

            return propertyBag.Build();
        }
        #endregion
    }

    public class OrderedMessageHeaderMetadata : IPropertyBagConvertible {
        #region Constructors, Initializers & Destructors ##########################################
        public OrderedMessageHeaderMetadata(int serialNumber) {
            SerialNumber = serialNumber;
        }
        #endregion
        #region Properties ########################################################################

        [ReflectingPropertyNameAttribute("SerialNumber")]
        public int SerialNumber { get; set; }

        #endregion

        #region Public Methods & Events ###########################################################
        public IPropertyBag ConvertToPropertyBag() {
            var propertyBag = new PropertyBagBuilder();
            propertyBag.Add("SerialNumber", SerialNumber);

            return propertyBag.Build();
        }
        #endregion
    }

    public class MessageReceivedEventArgs<TMessage> : EventArgs {
        public MessageReceivedEventArgs(TMessage message) {
            Message = message;
        }

        public TMessage Message { get; private set; }
    }
}
