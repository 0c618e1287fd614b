using System;
using System.Runtime.Serialization;

namespace DraneTia.Xbrl.Data {

	/// <summary>
	/// The protected serialization constructor lets a serialized instance be rebuilt, and the
	/// Serializable attribute allows the type to be serialized at all. A subclass that adds fields
	/// would also need to write those fields itself.
	/// </summary>
	[Serializable]
	public class RecursiveCalculationException : Exception {
		/// <summary>
		/// Initializes a new instance of the <see cref="RecursiveCalculationException"/> class.
		/// </summary>
		public RecursiveCalculationException() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="RecursiveCalculationException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public RecursiveCalculationException(string message) : base(message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="RecursiveCalculationException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="inner">The inner.</param>
		public RecursiveCalculationException(string message, Exception inner) : base(message, inner) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="RecursiveCalculationException"/> class.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected RecursiveCalculationException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }
	}
}
