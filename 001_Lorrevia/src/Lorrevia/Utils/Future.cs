namespace Lorrevia.Utils {
  /// <summary>
  /// A result that a coroutine fills in and its caller reads once the coroutine is done.
  /// Reads as its value, so a Future&lt;float&gt; compares like a float.
  /// </summary>
  public class Future<T> {
    public T Value;

    public Future() {
    }

    public Future(T value) {
      Value = value;
    }

    public static implicit operator T(Future<T> future) {
      return future.Value;
    }
  }

  public class Future<T1, T2> {
    public T1 Value;
    public T2 Value2;
  }

  public class Future<T1, T2, T3> {
    public T1 Value;
    public T2 Value2;
    public T3 Value3;
  }
}
