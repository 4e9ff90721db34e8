/*
 * Carries a schema exception and its severity to validation event handlers. Both are fixed at
 * construction.
 */
using System;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM {
	public class BinValidationEventArgs : EventArgs {
		public BinValidationEventArgs(BinSchemaException e, SeverityType s) {
			Exception = e;
			Severity = s;
		}

		public BinSchemaException Exception { get; }
		public SeverityType Severity { get; }
	}
}
