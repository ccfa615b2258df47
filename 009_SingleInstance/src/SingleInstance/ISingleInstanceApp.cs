using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Windows;

namespace SingleInstance
{
	/// <summary>
	/// Contract for an application that permits only one running copy at a time.
	/// </summary>
	public interface ISingleInstanceApp
	{
		bool IsExiting { get; }
		void FatalError(string errorMessage);
		/// <summary>
		/// Brings the main window forward when another launch is attempted.
		/// </summary>
		void ShowMainWindow();
		/// <summary>
		/// Exits the application when another launch is attempted while it is exiting.
		/// </summary>
		void ExitApp(SingleInstance singleInstance);
	}
}
