namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using TordeRia.Utilities.Processes;

    /// <summary>
    ///     A change keeping track of block order.
    /// </summary>
    internal class OrderChange : IChange
    {
        //-------------------------------------------------------------

        #region Fields

        /// <summary>
        ///     The _block instance.
        /// </summary>
        private IExecutingBlock _blockInstance;

        /// <summary>
        ///     The _block order.
        /// </summary>
        private int _blockOrder;

        #endregion

        // Constructors

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="OrderChange" /> class.
        /// </summary>
        /// <param name="repeatInstance">
        ///     The repeat instance.
        /// </param>
        /// <param name="repetitionOrder">
        ///     The repetition order.
        /// </param>
        internal OrderChange(IExecutingBlock repeatInstance, int repetitionOrder)
        {
            Ensure.ArgumentNotNull(repeatInstance, "repeatInstance");

            this._blockInstance = repeatInstance;
            this._blockOrder = repetitionOrder;
        }

        #endregion

        // Methods

        #region IChange implements

        /// <summary>
        ///     The undo.
        /// </summary>
        /// <param name="context">
        ///     The context.
        /// </param>
        public void Undo(IExecutionContext context)
        {
            // Undo restores the block order that was captured when this change was created.
            this._blockInstance.CurrentOrder = this._blockOrder;
        }

        #endregion
    }
}
