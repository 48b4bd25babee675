/*
 * Reply matched to its command by CommandId. The parameterless constructor leaves Result at zero,
 * which is Success, and leaves CommandId and ResponseData null.
 */
namespace Tobii.EyeTracking.Integration.Framework.Internal
{
    public class TestCommandResponse
    {
        public TestCommandResponse()
        {

        }
        public TestCommandResponse(string commandId, Result result, string responseData = null)
        {
            CommandId = commandId;
            Result = result;
            ResponseData = responseData;
        }

        public string CommandId { get; set; }
        public Result Result { get; set; }
        public string ResponseData { get; set; }

    }
}
