/*
 * Declares delegate types for CoreLib code: action and function forms taking one ref argument,
 * five- and six-argument Action and Func, and a set of older Delegate* types marked Obsolete.
 * Inside namespace CoreLib these declarations are found before any imported type with the same
 * name and arity.
 */
using System;

namespace CoreLib
{
	#region Basic Actions

	/// <summary>
	/// The callee may assign arg, and that assignment reaches the caller's variable.
	/// </summary>
	public delegate void RefAction<T>(ref T arg);

	public delegate void Action<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

	public delegate void Action<T1, T2, T3, T4, T5, T6>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6);

	#endregion

	#region Actions with refs

	// The argument is passed in as ref.
	
	[Obsolete("Use the appropriate Action or Func")]public delegate RET DelegateRefRet<RET, ONE>(ref ONE argOne);

	/// <summary>
	/// Marked Obsolete; same shape as RefAction&lt;ONE&gt;.
	/// </summary>
	[Obsolete("Use the appropriate Action or Func")]public delegate void DelegateRefVoid<ONE>(ref ONE argOne);

	#endregion
	#region Basic Functions

	/// <summary>
	/// Returns a result and, like RefAction, can replace the caller's variable through arg.
	/// </summary>
	public delegate TResult RefFunc<T, TResult>(ref T arg);

	public delegate TResult Func<T1, T2, T3, T4, T5, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

	public delegate TResult Func<T1, T2, T3, T4, T5, T6, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6);

	#endregion

	#region Functions with returns

	/// <summary>
	/// Marked Obsolete; the return type comes first here but last in Func, so DelegateRet&lt;RET,
	/// ONE&gt; has the shape of Func&lt;ONE, RET&gt;.
	/// </summary>
	[Obsolete("Use the appropriate Action or Func")]public delegate RET DelegateRet<RET>();

	[Obsolete("Use the appropriate Action or Func")]public delegate RET DelegateRet<RET, ONE>(ONE argOne);

	[Obsolete("Use the appropriate Action or Func")]public delegate RET DelegateRet<RET, ONE, TWO>(ONE argOne, TWO argTwo);

	[Obsolete("Use the appropriate Action or Func")]public delegate RET DelegateRet<RET, ONE, TWO, THREE>(ONE argOne, TWO argTwo, THREE argThree);

	[Obsolete("Use the appropriate Action or Func")]public delegate RET DelegateRet<RET, ONE, TWO, THREE, FOUR>(ONE argOne, TWO argTwo, THREE argThree, FOUR argFour);

	[Obsolete("Use the appropriate Action or Func")]public delegate RET DelegateRet<RET, ONE, TWO, THREE, FOUR, FIVE>(ONE argOne, TWO argTwo, THREE argThree, FOUR argFour, FIVE argFive);

	[Obsolete("Use the appropriate Action or Func")]public delegate RET DelegateRet<RET, ONE, TWO, THREE, FOUR, FIVE, SIX>(ONE argOne, TWO argTwo, THREE argThree, FOUR argFour, FIVE argFive, SIX argSix);
	#endregion
	#region Basic Voids

	/// <summary>
	/// Marked Obsolete; the DelegateVoid forms have the shape of Action with the same parameter
	/// order, including the five- and six-argument Action above.
	/// </summary>
	[Obsolete("Use the appropriate Action or Func")]public delegate void DelegateVoid();

	[Obsolete("Use the appropriate Action or Func")]public delegate void DelegateVoid<ONE>(ONE argOne);

	[Obsolete("Use the appropriate Action or Func")]public delegate void DelegateVoid<ONE, TWO>(ONE argOne, TWO argTwo);

	[Obsolete("Use the appropriate Action or Func")]public delegate void DelegateVoid<ONE, TWO, THREE>(ONE argOne, TWO argTwo, THREE argThree);

	[Obsolete("Use the appropriate Action or Func")]public delegate void DelegateVoid<ONE, TWO, THREE, FOUR>(ONE argOne, TWO argTwo, THREE argThree, FOUR argFour);

	[Obsolete("Use the appropriate Action or Func")]public delegate void DelegateVoid<ONE, TWO, THREE, FOUR, FIVE>(ONE argOne, TWO argTwo, THREE argThree, FOUR argFour, FIVE argFive);

	[Obsolete("Use the appropriate Action or Func")]public delegate void DelegateVoid<ONE, TWO, THREE, FOUR, FIVE, SIX>(ONE argOne, TWO argTwo, THREE argThree, FOUR argFour, FIVE argFive, SIX argSix);

	#endregion
}
