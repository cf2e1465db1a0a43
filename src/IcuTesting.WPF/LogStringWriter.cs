/*
 * A culture-aware string writer whose Flush clears everything written so far, so each flush starts
 * a fresh log buffer.
 */
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace IcuTesting.WPF
{
	internal class LogStringWriter : StringWriter
	{
		public LogStringWriter() : base(CultureInfo.CurrentCulture)
		{
		}
		public override void Flush()
		{
			base.Flush();
			var sb = base.GetStringBuilder();
			sb.Remove(0, sb.Length);
		}
	}
}
