namespace tougou_core.Models
{
    /// <summary>
    /// Outcome of a call: with GetError true the data is an ErrorMessage, otherwise the result.
    /// </summary>
    public class ResultModel
    {
        bool error;
        object data;

        public ResultModel()
        {
        }

        public ResultModel(bool error, object data)
        {
            this.error = error;
            this.data = data;
        }

        public bool GetError()
        {
            return error;
        }

        public object GetDataResult()
        {
            return data;
        }
    }

    public class ResetPasswordModel
    {
        public string CustomerNo;
    }
}
