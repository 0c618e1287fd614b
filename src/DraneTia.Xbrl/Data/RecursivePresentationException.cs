using System;
using System.Runtime.Serialization;

namespace DraneTia.Xbrl.Data {
	/// <summary>
	/// PresentationFactory throws this when an arc repeats among an element's ancestors. The
	/// message names the presentation description and the arc's From value.
	/// </summary>
	[Serializable]
	public class RecursivePresentationException : Exception {
		/// <summary>
		/// Initializes a new instance of the <see cref="RecursivePresentationException"/> class.
		/// </summary>
		public RecursivePresentationException() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="RecursivePresentationException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public RecursivePresentationException(string message) : base(message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="RecursivePresentationException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="inner">The inner.</param>
		public RecursivePresentationException(string message, Exception inner) : base(message, inner) { }


		/// <summary>
		/// Initializes a new instance of the <see cref="RecursivePresentationException"/> class.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected RecursivePresentationException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }
	}
}
