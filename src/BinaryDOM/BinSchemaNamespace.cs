/*
 * Describes a named namespace entry with a location and a kind (COM, DLL or DotNet), defaulting to
 * DotNet. ToString writes it as a namespace block after its annotation.
 */
using System;
using System.Text;

namespace Gartalia.BinaryDOM {
	[Serializable]
	public class BinSchemaNamespace : BinSchemaAnnotated {
		public BinSchemaNamespace() {
			Name = string.Empty;
			Location = string.Empty;
			Type = NameSpaceType.NAMESPACE_DOTNET;
		}

		public string Name { get; set; }
		public string Location { get; set; }
		public NameSpaceType Type { get; set; }

		public override string ToString() {
			StringBuilder buff = new StringBuilder(base.ToString());

			buff.AppendFormat("namespace {0} {{{1}", Name, Environment.NewLine);
			buff.Append("type ");
			// A Type outside these three cases writes no keyword, which leaves "type ;".
			switch (Type) {
				case NameSpaceType.NAMESPACE_COM:
					buff.Append("COM");
					break;
				case NameSpaceType.NAMESPACE_DLL:
					buff.Append("DLL");
					break;
				case NameSpaceType.NAMESPACE_DOTNET:
					buff.Append("DotNet");
					break;
			}

			buff.AppendFormat(";{0}", Environment.NewLine);
			buff.AppendFormat("location {0};{1}", Location, Environment.NewLine);
			buff.AppendFormat("}}{0}", Environment.NewLine);

			return buff.ToString();
		}
	}
}
