/*
 * A contract for a test helper that brackets each test with BeginTest and EndTest, runs code
 * through the WPF dispatcher, waits for idle or for conditions, and checks views by test name.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace IcuTesting.WPF
{
    public interface IIcuTester
	{
		IcuConfig Config { get; }
		TextWriter Out { get; }
		void BeginTest( string testContextName );
		void EndTest();
		void Invoke( Action method );
		void Invoke( UIElement ctrl, Action method );
		R Invoke<R>( Func<R> func );
		/// <summary>
		/// Returns the DispatcherOperation, so the caller can decide whether to wait for the queued
		/// call.
		/// </summary>
		DispatcherOperation InvokeQueued( Action method );		
		void ShowInfo();
        void ShowTestImages(params string[] gallery);
		void WaitForIdle();
		void WaitUntil( int timeout );
        void WaitUntil(Func<bool> condition);
        void WaitUntil(Func<bool> condition, int timeout, int interval);
		void WaitUntilClosed( Window window );
        void CheckView(UIElement view, string testName);
        void CheckView(UIElement view, string testName, string caption);
        void CheckView(UIElement view, string testName, string caption, params string[] gallery);
        void CheckLogTest(string text);
        string FullPath(string filename);
    }
}
