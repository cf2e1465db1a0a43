/*
 * Builds the check dialogs in code: a single check with expected and actual side by side, a
 * gallery of stored images, and the session's settings. Each public method runs its work through
 * GuiUtil.Invoke on the dispatcher that ui picks, so the caller blocks until the dialog closes,
 * and an exception raised while building it reaches the caller. All three share show, which puts a
 * body in a scroll viewer above a row of buttons and turns ShowDialog's answer into a bool.
 * value_view picks an Image for a bitmap and a read-only TextBox for anything else.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace VELMENO.UnitTest {
	/// <summary>The dialogs of the checks, built in code and shown
	/// modally on the application's UI thread.</summary>
	public class IcuViews {
		/// <summary>Shows a check: its names, expected and actual side by side,
		/// and its gallery. With canAccept it has Accept and Reject and answers
		/// true on Accept; else it has OK alone.</summary>
		public bool ShowCheck(IcuTestContext ctx, bool canAccept) {
			// ctx.TM must be set before this is called; ImageTest sets it just before.
			return GuiUtil.Invoke(ui(),()=>{
				var spec=ctx.Spec;
				var tm=ctx.TM;
				var body=new StackPanel();
				body.Children.Add(text(spec.TestName,FontWeights.Bold));
				// Note and then Scenario are added, each only when it is not empty.
				foreach (var line in new[]{spec.Note,spec.Scenario}.Where(s=>!string.IsNullOrEmpty(s))) {
					body.Children.Add(text(line,FontWeights.Normal));
				}
				var grid=new Grid();
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				// The first row sizes to the headers; the second takes the remaining height.
				// Expected goes in column 0 and actual in column 1.
				grid.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});
				grid.RowDefinitions.Add(new RowDefinition());
				// Expected is read only when a stored file exists. For an image model it reloads
				// the PNG, so the dialog shows the file as it is stored now.
				add_cell(grid,0,text("Expected",FontWeights.Bold),value_view(tm.HasExpected ? tm.Expected : "(new test)"));
				add_cell(grid,1,text("Actual",FontWeights.Bold),value_view(tm.Actual));
				body.Children.Add(grid);
				add_gallery(body,ctx.Config,spec.Gallery);
				return show("IcuTest: "+spec.TestName,body,canAccept);
			});
		}

		/// <summary>Shows the stored images that gallery names.</summary>
		public void ShowGallery(IcuConfigSession config, string[] gallery) {
			GuiUtil.Invoke(ui(),()=>{
				var body=new StackPanel();
				add_gallery(body,config,gallery);
				show("IcuTest: images",body,false);
			});
		}

		/// <summary>Shows the session's settings and the tests stored in its directory.</summary>
		public void ShowInfo(IcuConfigSession config) {
			GuiUtil.Invoke(ui(),()=>{
				var dir=config.TestDirectory;
				// Only .png and .txt files are listed, by file name and sorted. A missing
				// directory lists nothing instead of throwing.
				var stored=Directory.Exists(dir)
					? Directory.GetFiles(dir).Where(f=>f.EndsWith(".png") || f.EndsWith(".txt"))
						.Select(Path.GetFileName).OrderBy(f=>f)
					: Enumerable.Empty<string>();
				var info="Test directory: "+dir
					+"\nIsEnabled: "+config.IsEnabled
					+"\nCheck: "+config.Check
					+"\nOnFailShowDialog: "+config.OnFailShowDialog
					+"\nOnPassShowTest: "+config.OnPassShowTest
					+"\nPassNewTests: "+config.PassNewTests
					+"\n\nStored tests:\n"+string.Join("\n",stored);
				show("IcuTest: info",value_view(info),false);
			});
		}

		private static Dispatcher ui() {
			var app=Application.Current;
			// With no application, the calling thread's own dispatcher is used, so Invoke finds it
			// has access and shows the dialog directly on the caller's thread.
			return app == null ? Dispatcher.CurrentDispatcher : app.Dispatcher;
		}

		private static bool show(string title, UIElement body, bool canAccept) {
			// Capping the size at the work area makes a large image scroll inside the ScrollViewer
			// instead of growing the window past the screen.
			var window=new Window{
				Title=title,
				SizeToContent=SizeToContent.WidthAndHeight,
				WindowStartupLocation=WindowStartupLocation.CenterScreen,
				MaxWidth=SystemParameters.WorkArea.Width,
				MaxHeight=SystemParameters.WorkArea.Height
			};
			var buttons=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Right};
			if (canAccept) {
				var accept=new Button{Content="Accept",IsDefault=true,MinWidth=80,Margin=new Thickness(4)};
				// Setting DialogResult closes the window, and ShowDialog returns true. The cancel
				// button, Escape, or closing the window all end the dialog without true, and the
				// method reads that as false.
				accept.Click+=(sender,e)=>window.DialogResult=true;
				buttons.Children.Add(accept);
			}
			buttons.Children.Add(new Button{Content=canAccept ? "Reject" : "OK",IsCancel=true,MinWidth=80,Margin=new Thickness(4)});
			var panel=new DockPanel{Margin=new Thickness(8)};
			// The buttons are docked and added first, so the ScrollViewer, as the last child,
			// fills the rest.
			DockPanel.SetDock(buttons,Dock.Bottom);
			panel.Children.Add(buttons);
			panel.Children.Add(new ScrollViewer{Content=body,HorizontalScrollBarVisibility=ScrollBarVisibility.Auto});
			window.Content=panel;
			return window.ShowDialog() == true;
		}

		private static void add_cell(Grid grid, int column, UIElement header, UIElement value) {
			Grid.SetColumn(header,column);
			Grid.SetColumn(value,column);
			Grid.SetRow(value,1);
			grid.Children.Add(header);
			grid.Children.Add(value);
		}

		private static void add_gallery(Panel body, IcuConfigSession config, string[] gallery) {
			// A null gallery shows nothing. A name with no PNG shows the missing path instead of
			// throwing.
			foreach (var name in gallery ?? new string[0]) {
				var path=FileUtil.FullPath(config.TestDirectory,name+".png");
				body.Children.Add(text(name,FontWeights.Bold));
				body.Children.Add(File.Exists(path) ? value_view(ImageTestModel.Load(path)) : text("(no image "+path+")",FontWeights.Normal));
			}
		}

		/// <summary>An Image for a bitmap, a read-only TextBox for text.</summary>
		private static UIElement value_view(object value) {
			var bitmap=value as BitmapSource;
			if (bitmap != null) {
				return new Image{Source=bitmap,Stretch=Stretch.None,Margin=new Thickness(4),HorizontalAlignment=HorizontalAlignment.Left};
			}
			// Convert.ToString turns null into an empty string, so a missing value shows an empty
			// box.
			return new TextBox{Text=Convert.ToString(value),IsReadOnly=true,FontFamily=new FontFamily("Consolas"),
				Margin=new Thickness(4),HorizontalScrollBarVisibility=ScrollBarVisibility.Auto};
		}

		private static TextBlock text(string s, FontWeight weight) {
			return new TextBlock{Text=s,FontWeight=weight,Margin=new Thickness(4)};
		}
	}
}
