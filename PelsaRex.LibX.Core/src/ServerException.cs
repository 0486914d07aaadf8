/*
 * Exceptions that wrap a ServerError or a ModelStateError, turning the error into a display
 * message for the base constructor and keeping the original object in Error.
 */
using System.Text;

namespace PelsaRex.LibX.Core
{
    public class ServerErrorException : HttpClientException
    {
        private static string GetDisplayMessage(ServerError error)
        {
            var message = new StringBuilder();

            // The first line is the message, the localized error-code label and the code; each
            // detail's message then follows on its own line.
            message.Append($"{error.Message} {Resources.Strings.ErrorCode}={error.Code}");

            if (error.Details != null)
            {
                foreach (var detail in error.Details)
                {
                    message.Append(Environment.NewLine);
                    message.Append(detail.Message);
                }
            }

            return message.ToString();
        }

        public ServerErrorException(ServerError error) : base(GetDisplayMessage(error))
        {
            this.Error = error;
        }

        public ServerError Error { get; }
    }

    public class ModelStateException : HttpClientException
    {
        private static string GetDisplayMessage(ModelStateError error)
        {
            var message = new StringBuilder();
            message.Append(Resources.Strings.ModelStateError);

            if (error.Details != null)
            {
                // Each entry adds a new line holding all its messages run together with no
                // separator, and the key is not shown; for example {"Name": ["a", "b"]} adds the
                // line "ab".
                foreach (var detail in error.Details)
                {
                    message.Append(Environment.NewLine);

                    foreach (var item in detail.Value)
                    {
                        message.Append(item);
                    }
                }
            }

            return message.ToString();
        }



        public ModelStateException(ModelStateError error) : base(GetDisplayMessage(error))
        {
            this.Error = error;
        }

        public ModelStateError Error { get; }
    }
}
