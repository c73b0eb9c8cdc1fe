// Stands in for Unity's WWWForm (url-encoded form fields, multipart when binary data is added) and Ping (no packets are sent: answered at once).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, byte[]>> m_Fields = new List<KeyValuePair<string, byte[]>>();
		readonly List<string[]> m_Files = new List<string[]>();
		readonly string m_Boundary = "----UnityFormBoundary" + System.Guid.NewGuid().ToString("N").Substring(0, 16);
		public void AddField(string fieldName, string value) => m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, Encoding.UTF8.GetBytes(value ?? "")));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, contents));
			m_Files.Add(new[] { fieldName, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream" });
		}
		public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", m_Files.Count > 0 ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" } };
		public byte[] data
		{
			get
			{
				if (m_Files.Count == 0)
				{
					List<string> parts = new List<string>();
					foreach (KeyValuePair<string, byte[]> f in m_Fields) parts.Add(Networking.UnityWebRequest.EscapeURL(f.Key) + "=" + Networking.UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(f.Value)));
					return Encoding.UTF8.GetBytes(string.Join("&", parts));
				}
				MemoryStream ms = new MemoryStream();
				void W(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
				foreach (KeyValuePair<string, byte[]> f in m_Fields)
				{
					string[] file = m_Files.Find(x => x[0] == f.Key);
					W("--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"" + (file != null ? "; filename=\"" + file[1] + "\"\r\nContent-Type: " + file[2] : "\r\nContent-Type: text/plain; charset=\"utf-8\"") + "\r\n\r\n");
					ms.Write(f.Value, 0, f.Value.Length);
					W("\r\n");
				}
				W("--" + m_Boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}

	public sealed class Ping
	{
		public Ping(string address) { ip = address; }
		public string ip { get; }
		public bool isDone => true;
		public int time => 1;
		public void DestroyPing() { }
	}
}
