/*
 * Holds the extensions of an extensible object and ties each extension's lifetime to its holder.
 * Inserting an item attaches it to the holder, and removing one detaches it. Find and FindAll
 * filter the items by runtime type.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;

namespace TordeRia.Nfield.InterviewEngine.Helpers
{
	sealed class ExtensionCollection<T> : Collection<IExtension<T>>, IExtensionCollection<T> where T : IExtensibleObject<T>
	{
		private readonly T _holder;

		public bool IsReadOnly
		{
			get { return false; }
		}

		public ExtensionCollection(T holder)
		{
			_holder = holder;
		}

		public TE Find<TE>()
		{
			// Returns the first item of the requested type, or default(TE) if none matches. The
			// cast goes through object because IExtension<T> and TE are unrelated type parameters.
			return (TE) (object) this.FirstOrDefault(t => t is TE);
		}

		public Collection<TE> FindAll<TE>()
		{
			var result = new Collection<TE>();
			foreach (var t in this)
			{
				if (t is TE)
				{
					result.Add((TE) (object) t);
				}
			}
			return result;
		}

		protected override void InsertItem(int index, IExtension<T> item)
		{
			// The item is attached only after it is in the list, so Attach already sees it inside
			// the collection.
			base.InsertItem(index, item);
			item.Attach(_holder);
		}

		protected override void RemoveItem(int index)
		{
			// Detach runs while the item is still in the list, before base removal.
			this[index].Detach(_holder);
			base.RemoveItem(index);
		}
	}
}
