namespace RalteLix.Common.Communication
{
    /// <summary>
    /// The envelope every answer of the backend comes in.
    /// </summary>
    public class ApiResponse
    {
        public int StatusCode { get; set; }

        public string ErrorMessage { get; set; }

        public object Result { get; set; }
    }
}
