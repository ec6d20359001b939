/// <summary>
/// Declares reusable delegate types: BoolCallBack returns a bool from zero or one argument, and
/// CallBack returns nothing and takes zero to six generic arguments.
/// </summary>
public delegate bool BoolCallBack();

public delegate bool BoolCallBack<T>(T arg);

public delegate void CallBack();

public delegate void CallBack<T>(T arg);

public delegate void CallBack<T, X>(T arg1, X arg2);

public delegate void CallBack<T, X, Y>(T arg1, X arg2, Y arg3);

public delegate void CallBack<T, X, Y, Z>(T arg1, X arg2, Y arg3, Z arg4);

public delegate void CallBack<T, X, Y, Z, W>(T arg1, X arg2, Y arg3, Z arg4, W arg5);

public delegate void CallBack<T, X, Y, Z, W, U>(T arg1, X arg2, Y arg3, Z arg4, W arg5, U arg6);
