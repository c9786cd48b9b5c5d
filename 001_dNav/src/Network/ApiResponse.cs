/*
 * Represents the outcome of a network call as a success flag. A generic subclass also carries a
 * result value. Both classes are built only through their static factory methods, because the
 * constructors are protected.
 */
namespace dNav.Network
{
    public class ApiResponse
    {
        public bool Success { get; }

        protected ApiResponse(bool success)
        {
            Success = success;
        }

        public static ApiResponse Succeeded() => new ApiResponse(success: true);

        public static ApiResponse Failed() => new ApiResponse(success: false);
    }

    public class ApiResponse<T> : ApiResponse
    {
        public T Result { get; }

        protected ApiResponse(T result, bool success) : base(success)
        {
            Result = result;
        }

        /// <summary>
        /// These hide the base factories so that generic callers get an ApiResponse&lt;T&gt; back,
        /// with Result set to default(T), for example null for reference types.
        /// </summary>
        public static new ApiResponse<T> Succeeded() => new ApiResponse<T>(result: default(T), success: true);

        public static new ApiResponse<T> Failed() => new ApiResponse<T>(result: default(T), success: false);

        public static ApiResponse<T> Succeeded(T result) => new ApiResponse<T>(result, success: true);

        public static ApiResponse<T> Failed(T result) => new ApiResponse<T>(result, success: false);
    }
}
