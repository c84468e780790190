namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine.Interfaces;
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using TordeRia.Utilities.Processes;

    /// <summary>
    ///     Implements a stack based navigation history
    /// </summary>
    [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal class NavigationHistory : INavigationHistory, IExtension<ExecutionContext>
    {
        //-------------------------------------------------------------

        #region Fields

        /// <summary>
        ///     The _stack.
        /// </summary>
        private readonly Stack<Entry> _stack = new Stack<Entry>();

        /// <summary>
        ///     The _current order.
        /// </summary>
        private int _currentOrder;

        /// <summary>
        ///     The execution context.
        /// </summary>
        internal IExecutionContext ExecutionContext;

        /// <summary>
        ///     The _screen renderer.
        /// </summary>
        private IScreenRenderer _screenRenderer;

        private IPosition _position;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Test access to the top of the stack()
        /// </summary>
        public Entry TestStackPeek
        {
            get
            {
                return this._stack.Peek();
            }
        }

        /// <summary>
        ///     Test access to check whether the stack contains an entry
        /// </summary>
        /// <param name="previousEntry">
        ///     The entry to look for.
        /// </param>
        /// <returns>
        ///     True when the stack contains the entry.
        /// </returns>
        internal bool TestStackContains(Entry previousEntry)
        {
            return this._stack.Contains(previousEntry);
        }

        /// <summary>
        ///     Test access to the number of entries on the stack
        /// </summary>
        public int TestStackCount
        {
            get
            {
                return this._stack.Count;
            }
        }

        /// <summary>
        ///     Test access to push an entry on the stack
        /// </summary>
        /// <param name="entry">
        ///     The entry to push.
        /// </param>
        /// <returns>
        ///     The history order given to the entry.
        /// </returns>
        internal int TestAddEntry(Entry entry)
        {
            // The entry already on top gets the new entry's button, so each entry records how to
            // move forward from its own screen to the next one.
            if (this._stack.Count > 0)
            {
                this._stack.Peek().ButtonToNavigate = entry.ButtonToNavigate;
            }

            // The newest entry has no screen after it yet, so it carries no navigation button.
            entry.ButtonToNavigate = null;
            // Orders are unique and increase for the life of this instance; they are never reused
            // after entries are popped or cleared.
            entry.HistoryOrder = ++this._currentOrder;
            this._stack.Push(entry);
            return this._currentOrder;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the screen renderer.
        /// </summary>
        private IScreenRenderer ScreenRenderer
        {
            get
            {
                // Resolved lazily on first use, so ExecutionContext must be attached before any
                // navigation runs.
                return this._screenRenderer ?? (this._screenRenderer = this.ExecutionContext.GetExtension<IScreenRenderer>());
            }
        }

        private IPosition Position
        {
            get
            {
                return this._position ?? (this._position = this.ExecutionContext.GetExtension<IPosition>());
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Check if the navigation path to when the interview was first prepared is already recorded
        /// </summary>
        /// <param name="interviewData">
        ///     The interview Data.
        /// </param>
        /// <returns>
        ///     The <see cref="bool" />.
        /// </returns>
        public bool TryGetNavigationPathTo(InterviewData interviewData)
        {
            // Returns false without changing anything when no entry with this order is on the
            // stack, for example after the stack was cleared.
            int order = interviewData.HistoryOrder;
            bool result = this._stack.Any(entry => entry.HistoryOrder == order);
            if (result)
            {
                ////Move screen to the one where we stopped
                this.NavigateToPath(interviewData, this.NavigateTo(order));
            }

            return result;
        }

        /// <summary>
        ///     Navigate to previous screen
        /// </summary>
        /// <param name="path">
        ///     The path.
        /// </param>
        /// <param name="interviewData">
        ///     The interview Data.
        /// </param>
        private void NavigateToPath(InterviewData interviewData, IEnumerable<ButtonDefinition> path)
        {
            // Copying to a list runs the lazy NavigateTo iterator to the end here, popping the
            // stack before any screen is rendered.
            var navigationPath = new List<ButtonDefinition>(path);
            if (navigationPath.Count == 0)
            {
                return;
            }

            Screen newScreen = null;
            // Every button is replayed, but only the screen from the last step is kept as the
            // resumed screen.
            navigationPath.ForEach(
                item =>
                newScreen = item == ButtonDefinition.Back ? this.ScreenRenderer.RenderScreenByMovingBack() : this.ScreenRenderer.RenderScreenByMovingForward());
            if (newScreen != null)
            {
                interviewData.ScreenId = newScreen.ScreenId;
            }
        }

        /// <summary>
        ///     Gets the navigation path to order navigation path.
        /// </summary>
        /// <param name="order">
        ///     The order.
        /// </param>
        /// <returns>
        ///     The <see cref="IEnumerable" />.
        /// </returns>
        private IEnumerable<ButtonDefinition> NavigateTo(int order)
        {
            // Peek throws when the stack is empty; callers check first that an entry with this
            // order exists.
            if (this._stack.Peek().HistoryOrder == order)
            {
                yield break;
            }

            Entry entry;
            do
            {
                // Entries newer than the target are discarded, and their buttons are replayed in
                // pop order.
                entry = this._stack.Pop();
                var item = entry.ButtonToNavigate;
                if (item != null)
                {
                    yield return item;
                    foreach (var extraButton in entry.ExtraButtonsForPage)
                    {
                        yield return extraButton;
                    }
                }
            } while (this._stack.Peek().HistoryOrder != order);

            // The target entry stays on the stack, and its own button and page buttons are
            // replayed last.
            var previousEntry = this._stack.Peek();
            if (previousEntry.ButtonToNavigate != null)
            {
                yield return previousEntry.ButtonToNavigate;
            }

            foreach (var extraButton in previousEntry.ExtraButtonsForPage)
            {
                yield return extraButton;
            }
        }

        /// <summary>
        ///     Navigate to a screen using a specified button
        /// </summary>
        /// <param name="buttonUsed">
        ///     The button used.
        /// </param>
        /// <param name="newScreen">
        ///     The new Screen.
        /// </param>
        public void NavigateToScreen(ButtonDefinition buttonUsed, Screen newScreen)
        {
            // A null screen leaves the history untouched.
            if (newScreen == null)
            {
                return;
            }

            bool isPage = this.Position.Current.Block != null && this.Position.Current.Block.BlockType == BlockType.Page;

            // A screen with no Back button cannot be reversed, so the history starts over, unless
            // that screen was reached by moving back.
            bool foundBack = newScreen.Buttons.Any(button => ButtonDefinition.Back == (ButtonDefinition)button);
            if (!foundBack && buttonUsed != ButtonDefinition.Back)
            {
                this._stack.Clear();
            }

            if (this._stack.Count > 0)
            {
                var previousEntry = this._stack.Peek();
                // The button that undoes this move is stored on the previous entry. When the move
                // cannot be undone, that entry is removed.
                previousEntry.ButtonToNavigate = FindReverse(buttonUsed);
                if (previousEntry.ButtonToNavigate == null)
                {
                    this._stack.Pop();
                }
            }

            // The screen and its new entry share the same order, which is what
            // TryGetNavigationPathTo later searches for.
            newScreen.HistoryOrder = ++this._currentOrder;
            var newEntry = new Entry { HistoryOrder = this._currentOrder, IsPage = isPage };
            if (this._stack.Count > 0)
            {
                // Page entries build up the buttons used along the current run of pages. For
                // example, two Next presses give [Next, Next].
                if (isPage)
                {
                    var previousEntry = this._stack.Peek();
                    newEntry.ExtraButtonsForPage.AddRange(previousEntry.ExtraButtonsForPage);
                    newEntry.ExtraButtonsForPage.Add(buttonUsed);
                }
            }

            this._stack.Push(newEntry);
        }

        #endregion

        // Methods

        #region Methods

        /// <summary>
        ///     Finds the button that reverses the navigation done with the specified button.
        /// </summary>
        /// <param name="buttonUsed">
        ///     The button used.
        /// </param>
        /// <returns>
        ///     The reversing button, or null when there is none.
        /// </returns>
        private static ButtonDefinition FindReverse(ButtonDefinition buttonUsed)
        {
            // Start and Next are undone with Back, and Back is undone with Next. Any other button
            // returns null.
            if (buttonUsed == ButtonDefinition.Start || buttonUsed == ButtonDefinition.Next)
            {
                return ButtonDefinition.Back;
            }

            if (buttonUsed == ButtonDefinition.Back)
            {
                return ButtonDefinition.Next;
            }

            return null;
        }

        #endregion

        #region IExtension implements

        /// <summary>
        ///     The attach.
        /// </summary>
        /// <param name="owner">
        ///     The owner.
        /// </param>
        public void Attach(ExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");

            this.ExecutionContext = owner;
        }

        /// <summary>
        ///     The detach.
        /// </summary>
        /// <param name="owner">
        ///     The owner.
        /// </param>
        public void Detach(ExecutionContext owner)
        {
            this.ExecutionContext = null;
        }

        #endregion

        //-------------------------------------------------------------

        /// <summary>
        ///     Bookkeeping entry for the navigation history.
        /// </summary>
        internal class Entry
        {
            #region Public Properties

            /// <summary>
            ///     Gets or sets a value indicating whether is screen or a page.
            /// </summary>
            public bool IsPage { get; set; }

            /// <summary>
            ///     Gets or sets the order.
            /// </summary>
            public int HistoryOrder { get; set; }

            /// <summary>
            ///     Gets the button to navigate.
            /// </summary>
            public ButtonDefinition ButtonToNavigate { get; set; }

            #endregion

            /// <summary>
            /// Buttons replayed after ButtonToNavigate when moving through this entry.
            /// </summary>
            public List<ButtonDefinition> ExtraButtonsForPage = new List<ButtonDefinition>();
        }
    }
}
