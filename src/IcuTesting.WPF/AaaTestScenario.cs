/*
 * Defines a test scenario in arrange-act-assert form with a role/feature/benefit story, and three
 * ways to supply its steps. AaaTestScenario holds the story text and empty virtual steps to
 * override. Scenario runs steps held as delegates, either copied from another ITestScenario or
 * assigned directly. WindowScenario<T> creates and shows a WPF element in Arrange, finds its
 * controls by name, and closes its window in Finally unless it is marked reusable. Find and
 * FindAll need Window to be set first, either by Arrange or by assigning UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VELMENO;
using System.Windows.Controls;

namespace IcuTesting.WPF
{
    public interface ITestScenario
    {
        IcuTest Icu { get; set; }
        string Role { get; set; }
        string Feature { get; set; }
        string Benefit { get; set; }
        string Summary { get; }
        Exception Err { get; set; }

        void Arrange();
        void Act();
        void Asserts();
        void Finally();
    }

    /// <summary>
    /// The step bodies are empty, so a subclass overrides only the steps it needs.
    /// </summary>
    public class AaaTestScenario : ITestScenario
    {
        public IcuTest Icu { get; set; }
        public string Role { get; set; }
        public string Feature { get; set; }
        public string Benefit { get; set; }
        public Exception Err { get; set; }

        public virtual void Arrange()
        {
        }
        public virtual void Act()
        {
        }
        public virtual void Asserts()
        {
        }
        public virtual void Finally()
        {
        }

        /// <summary>
        /// Builds the user-story text with one line per non-empty part. For example, Role "tester"
        /// and Benefit "fast runs" give "As a tester\nSo that fast runs". With all three parts
        /// empty it returns the fixed incomplete message.
        /// </summary>
        public string Summary
        {
            get
            {
                string s = "";
                if (!string.IsNullOrEmpty(Role))
                {
                    s += "\nAs a " + Role;
                }
                if (!string.IsNullOrEmpty(Feature))
                {
                    s += "\nI want " + Feature;
                }
                if (!string.IsNullOrEmpty(Benefit))
                {
                    s += "\nSo that " + Benefit;
                }
                // Every part adds a leading newline, so only the first one needs stripping to
                // avoid a blank first line.
                if (s.StartsWith("\n", StringComparison.CurrentCulture))
                {
                    s = s.Substring(1);  // Remove extra "\n"
                }
                if (string.IsNullOrEmpty(s))
                {
                    s = "Incomplete scenario definition";
                }
                return s;
            }
        }
    }

    public class Scenario : AaaTestScenario
    {
        /// <summary>
        /// The no-op delegates mean an unassigned step does nothing instead of throwing a
        /// NullReferenceException when it is called.
        /// </summary>
        public Scenario()
        {
            ArrangeAction = null_action;
            ActAction = null_action;
            AssertAction = null_action;
            FinallyAction = null_action;
        }

        /// <summary>
        /// Runs the parameterless constructor first, then copies the story text and binds each step
        /// delegate to the base scenario's method, so the base's overrides run. Err is not copied.
        /// Any single delegate can then be replaced to change one step.
        /// </summary>
        public Scenario(ITestScenario baseScenario)
            : this()
        {
            this.Base = baseScenario;
            if (Base == null)
            {
                throw new ArgumentNullException("baseScenario");
            }

            Icu = Base.Icu;
            Role = Base.Role;
            Feature = Base.Feature;
            Benefit = Base.Benefit;

            ArrangeAction = Base.Arrange;
            ActAction = Base.Act;
            AssertAction = Base.Asserts;
            FinallyAction = Base.Finally;
        }

        private static void null_action() { }

        public ITestScenario Base { get; set; }
        public Action ArrangeAction { get; set; }
        public Action ActAction { get; set; }
        public Action AssertAction { get; set; }
        public Action FinallyAction { get; set; }


        public override void Arrange()
        {
            ArrangeAction();
        }
        public override void Act()
        {
            ActAction();
        }
        public override void Asserts()
        {
            AssertAction();
        }
        public override void Finally()
        {
            FinallyAction();
        }
    }

    /// <summary>
    /// Wraps a WPF element of type T. When the element is a Window it is also tracked in Window, so
    /// it can be shown, searched and closed.
    /// </summary>
    public class WindowScenario<T> : AaaTestScenario, IDisposable
        where T : UIElement
    {
        /// <summary>
        /// A static field in a generic class, so one helper exists per closed type T.
        /// </summary>
        static GuiHelper gui = new GuiHelper();
        private T ui;
        /// <summary>
        /// A cached lookup from name to element, built from Window's visual tree and rebuilt on
        /// demand by FindAll.
        /// </summary>
        private ILookup<string, FrameworkElement> lu;

        public T UI
        {
            get
            {
                return ui;
            }
            // Window is assigned only when the value is a Window; setting a non-window UI leaves
            // Window unchanged.
            set
            {
                ui = value;
                if ( ui is Window )
                {
                    Window = ui as Window;
                }
            }
        }
        public Window Window { get; set; }
        public bool Reusable { get; set; }

        /// <summary>
        /// Returns the single TElement under the trimmed name. Repeats of the same instance are
        /// accepted: a Button with Name "ok" and Content "ok" appears twice under "ok" and is still
        /// returned. Two different elements under one name throw.
        /// </summary>
        public TElement Find<TElement>( string name ) where TElement : FrameworkElement
        {
            var controls = FindAll<TElement>(name);
            var n = controls.Count();
            // Also reached when the name exists but no element under it is a TElement, e.g.
            // Find<TextBox>("Save") when only a Button has that content.
            if (n == 0)
            {
                throw new ArgumentOutOfRangeException("Cannot find element '" + name + "'");
            }
            var c0 = controls.First();
            if ( n > 1 )
            {
                if (controls.Any( x => x != c0))
                {
                    throw new ArgumentOutOfRangeException("Multiple elements named '" + name + "'.  Use GetAll<> instead.");
                }
            }
            return c0;
        }

        public IEnumerable<TElement> FindAll<TElement>(string name) 
            where TElement : FrameworkElement
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            name = name.Trim();
            // A missing name triggers a rebuild, because controls may have been added since the
            // lookup was cached. A name already in the cached lookup is served without rebuilding.
            if (lu == null || !lu.Contains(name))
            {
                lu = gui.controlLookup(Window);
            }
            if (!lu.Contains(name))
            {
                throw new ArgumentOutOfRangeException("Cannot find element '" + name + "'");
            }
            // Filtering by type happens after the name match, so the result can be empty.
            return lu[name].OfType<TElement>();
        }
		
		
        /// <summary>
        /// Creates T through its parameterless constructor only when UI was not set beforehand,
        /// then shows the window if UI is a Window. For types whose constructors need arguments,
        /// override Arrange or set UI first.
        /// </summary>
        public override void Arrange()
        {
            if (UI == null)
            {
                try
                {
                    UI = Activator.CreateInstance<T>();
                }
                catch (MissingMethodException)
                {
                    throw new MissingMethodException(
                        "Cannot find parameterless constructor for Window or UI.\nProvide one or override Arrange().");
                }
            }
            if (Window != null)
            {
                Window.Show();
            }
        }
        public override void Asserts()
        {
            if (UI == null)
            {
                throw new Exception("Could not initialize " + typeof(T).Name);
            }
        }
        /// <summary>
        /// Reusable keeps the window open after the scenario; otherwise the window is closed here.
        /// </summary>
        public override void Finally()
        {
            if (!Reusable)
            {
                Dispose();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Closing the window and setting Window to null makes a second Dispose do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Window != null)
                {
                    Window.Close();
                    Window = null;
                }
            }
        }
    }
}
