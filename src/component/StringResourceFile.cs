using System.IO;
using System.Collections.Generic;
using System.Xml;

namespace TalsaLia.component
{
	/// <summary>
	/// StringResourceFile liest XML-Stringressourcen ein
	/// </summary>
	public class StringResourceFile
	{
		private Dictionary<string,string> strings = new Dictionary<string, string>(500);

		/// <summary>
		/// liest das übergebene XML-Dokument und hängt die Ressourcen an die vorhandenen Ressourcen an.
		/// Bereits vorhandene Ressourcen werden überschrieben.
		/// </summary>
		/// <param name="xml">XML-String-Ressourcendefintion nach AndroidStudio-Schema</param>
		public void loadFromString(string xml) {
			using ( XmlReader reader = XmlReader.Create(new StringReader(xml)) ) {
				string id = "";
				while ( reader.Read() ) {
					switch ( reader.NodeType ) {
						case XmlNodeType.Element: 
							// An element without a name, such as an inline tag or an array item, adds
							// its text to the string around it.
							string name = reader.GetAttribute("name");
							if ( name!=null ) {
								id = name;
								strings[id] = "";
							}
							break;
						case XmlNodeType.ProcessingInstruction:
						case XmlNodeType.XmlDeclaration:
						case XmlNodeType.EndElement: 
						case XmlNodeType.Comment:
							break;
						case XmlNodeType.Text:
							strings[id] = getString(id) + reader.Value.Replace("\\n", "\n");
							break;
					}
				}
			}
		}

		/// <summary>
		/// liefert die in der angegebenen ID gelagerte String-Ressource als UTF8-String zurück.
		/// Ist die angeforderte Ressource nicht vorhanden, so wird ein Leerstring zurückgeliefert
		/// </summary>
		/// <param name="res">ID der Ressource, die Ressourcen-ID ist die ID unter der im XML-Dokumen die eigentliche Ressource abgelegt ist, nicht die Content-ID</param>
		/// <returns>Inhalt der Ressource oder Leerstring</returns>
		public string getString(string res) {
			string result = "";
			if ( strings.ContainsKey(res) ) {
				result = strings[res];
			}
			return result;
		}

		/// <summary>
		/// entfernt alle String-Resourcen
		/// </summary>
		public void clear() {
			strings.Clear();
		}
	}
}
