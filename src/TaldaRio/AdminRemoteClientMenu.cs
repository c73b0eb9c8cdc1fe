/*
 * Streams Unity log lines over TCP: Connect opens the socket and an auto-flushing writer, and
 * LoggingRemotely hooks SendLog into Unity's threaded log event. Until a connection succeeds,
 * SendLog drops every line.
 */
using System;
using System.IO;
using System.Net.Sockets;
using UnityEngine;

namespace TaldaRio {

	/// <summary>
	/// Connects this client to a remote admin at ip:port and, while LoggingRemotely is on, sends
	/// every log line there.
	/// </summary>
	public class AdminRemoteClientMenu : AdminMenuCategory<AdminRemoteClientMenu>
	{
		public const string MENU_TITLE = "Remote Client";
		public const string MENU_PREFAB = "AdminMenu/Menus/AdminRemoteClientMenu";

		private TcpClient client;
		private StreamWriter writer;
		private bool loggingRemotely;

		public static AdminMenu.Category CreateCategory()
		{
			var category = new AdminMenu.Category();
			category.AdminOnly = false;
			category.Title = MENU_TITLE;
			category.PrefabResource = MENU_PREFAB;
			return category;
		}

		public bool LoggingRemotely
		{
			get { return loggingRemotely; }
			set
			{
				// Unsubscribing first means setting true twice still leaves one handler, so each
				// line goes out once.
				Application.logMessageReceivedThreaded -= SendLog;
				if (value)
				{
					Application.logMessageReceivedThreaded += SendLog;
				}
				loggingRemotely = value;
			}
		}

		public void Connect(string ip, string port)
		{
			try
			{
				// A non-numeric port throws before any field is set, and the catch only logs a
				// warning.
				client = new TcpClient(ip, int.Parse(port));
				writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
			}
			catch (Exception e)
			{
				PSLog.W(CommonLogCategories.Core)(PSLog.Format("Remote admin {0}:{1} not reachable: {2}", new object[] { ip, port, e.Message }));
			}
		}

		private void SendLog(string message, string stackTrace, LogType type)
		{
			if (writer == null)
			{
				return;
			}
			lock (writer)
			{
				try
				{
					writer.WriteLine("{0}: {1}", type, message);
				}
				catch (IOException)
				{
					// After a write error the writer is dropped, so later lines stop at the null
					// check.
					writer = null;
				}
			}
		}
	}
}
