namespace System.Collections.Generic
{
	/// <summary>
	/// Defines a factory for creating various flavours of queues
	/// </summary>
	public interface IQueueFactory
	{
		/// <summary>
		/// Creates an empty queue
		/// </summary>
		IQueue<T> CreateQueue<T>();
		
		/// <summary>
		/// Creates a queue from the given collection
		/// </summary>
		IQueue<T> CreateQueue<T>(IEnumerable<T> collection);

		/// <summary>
		/// Creates an empty blocking queue
		/// </summary>
		IBlockingQueue<T> CreateBlockingQueue<T>();

		/// <summary>
		/// Creates a blocking queue from the given collection
		/// </summary>
		IBlockingQueue<T> CreateBlockingQueue<T>(IEnumerable<T> collection);
	}
}
