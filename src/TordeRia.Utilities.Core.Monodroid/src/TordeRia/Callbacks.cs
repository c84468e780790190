using System.Diagnostics.CodeAnalysis;

namespace TordeRia
{
    /// <summary>
    /// A delegate to an action method with no parameters and no return value.
    /// </summary>
    public delegate void ActionCallback();

    /// <summary>
    /// A delegate to an action method with one parameter and no return value.
    /// </summary>
    /// <typeparam name="T">Type of the parameter</typeparam>
    /// <param name="parameter">parameter</param>
    public delegate void ActionCallback<T>(T parameter);

    /// <summary>
    /// A delegate to an action method with two parameters and no return value.
    /// </summary>
    /// <typeparam name="T1">Type of first parameter.</typeparam>
    /// <typeparam name="T2">Type of second parameter.</typeparam>
    /// <param name="par1">Parameter 1.</param>
    /// <param name="par2">Parameter 2.</param>
    public delegate void ActionCallback<T1, T2>(T1 par1, T2 par2);

    /// <summary>
    /// A Delegate to a function with no parameters and a return value.
    /// </summary>
    /// <typeparam name="TResult">the return type</typeparam>
    /// <returns>The result of the method.</returns>
    public delegate TResult FuncCallback<TResult>();

    /// <summary>
    /// A Delegate to a function with one parameter and a return value.
    /// </summary>
    /// <typeparam name="T">The type of the parameter.</typeparam>
    /// <typeparam name="TResult">The return type.</typeparam>
    /// <param name="par1">Parameter 1.</param>
    /// <returns>The result of the method.</returns>
    public delegate TResult FuncCallback<T, TResult>(T par1);

    /// <summary>
    /// A Delegate to a function with two parameters and a return value.
    /// </summary>
    /// <typeparam name="T1">Type of first parameter.</typeparam>
    /// <typeparam name="T2">Type of second parameter.</typeparam>
    /// <typeparam name="TResult">The return type.</typeparam>
    /// <param name="par1">Parameter 1.</param>
    /// <param name="par2">Parameter 2.</param>
    /// <returns>The result of the method.</returns>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public delegate TResult FuncCallback<T1, T2, TResult>(T1 par1, T2 par2);

    /// <summary>
    /// A Delegate to a function with three parameters and a return value, used for methods that may throw errors
    /// </summary>
    /// <typeparam name="T1">Type of first parameter.</typeparam>
    /// <typeparam name="T2">Type of second parameter.</typeparam>
    /// <typeparam name="T3">Type of third parameter.</typeparam>
    /// <typeparam name="TResult">The return type.</typeparam>
    /// <param name="par1">Parameter 1.</param>
    /// <param name="par2">Parameter 2.</param>
    /// <param name="par3">Parameter 3.</param>
    /// <returns>The result of the method.</returns>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public delegate TResult FuncCallback<T1, T2, T3, TResult>(T1 par1, T2 par2, T3 par3);

}
