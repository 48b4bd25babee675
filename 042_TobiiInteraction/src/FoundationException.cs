namespace Tobii.Interaction
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Exceptions thrown by Foundation framework when it encounters an error.
	/// </summary>
	[Serializable]
	public class FoundationException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FoundationException"/> class.
		/// </summary>
		public FoundationException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FoundationException"/> class.
		/// </summary>
		/// <param name="message">The human readable explanation of the exception.</param>
		public FoundationException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FoundationException"/> class.
		/// </summary>
		/// <param name="message">The human readable explanation of the exception.</param>
		/// <param name="innerException">The inner exception.</param>
		public FoundationException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FoundationException"/> class.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected FoundationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
