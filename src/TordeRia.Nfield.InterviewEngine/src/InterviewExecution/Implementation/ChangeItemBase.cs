/*
 * Supplies default behavior for change records: no change counts as the same item, finding one
 * returns null, and the same-item action does nothing.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class ChangeItemBase 
	{
        public virtual int LineNumber { get; set; } 

        // Default items are not the same
        public virtual bool IsSameItem(IChange change) 
		{
			return false;
		}

        // default do nothing
        public virtual void SameItemAction(IChangeHistory changeHistory)
        {
        }

        public virtual IChange FindSameItem(IChangeHistory changeHistory)
		{
			return null;
		}

		/// <summary>
		/// The base getter always throws, so any derived change read through ItemHash must override
		/// it.
		/// </summary>
		public virtual int ItemHash
        { 
			get
			{
				throw new System.NotImplementedException();
		    }
		}
	}
}
