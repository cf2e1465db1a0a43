using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VELMENO {
	/// <summary>Base of the view models: raises PropertyChanged.</summary>
	public abstract class ViewModelBase : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raises PropertyChanged for the property whose setter calls it.</summary>
		protected void Inv([CallerMemberName] string propertyName=null) {
			var handler=PropertyChanged;
			if (handler != null) {
				handler(this,new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	/// <summary>Notes that a model has changed, and hands the change on
	/// when it is flushed.</summary>
	public class VMBuffer {
		private readonly Action flush;

		public bool NeedsFlush { get; set; }

		public VMBuffer(INotifyPropertyChanged model, Action flush) {
			if (model == null) {
				throw new ArgumentNullException("model");
			}
			if (flush == null) {
				throw new ArgumentNullException("flush");
			}
			this.flush=flush;
			model.PropertyChanged+=(sender,e)=>NeedsFlush=true;
		}

		public void Flush() {
			if (NeedsFlush) {
				flush();
				NeedsFlush=false;
			}
		}
	}
}
