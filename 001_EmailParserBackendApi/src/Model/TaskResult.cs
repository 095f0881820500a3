/*
 * A generic data-contract task result: its TaskStatus, a result of type T, error text, and
 * progress percent and message; the contract name's {0} takes T's contract name.
 */
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace EmailParserBackendApi.Model
{
    [DataContract(Name = "TaskResultOf{0}")]
    public class TaskResult<T>
    {
        [DataMember]
        public TaskStatus status;
        [DataMember]
        public T result;
        [DataMember]
        public string error_message;
        [DataMember]
        public int progress_percent;
        [DataMember]
        public string progress_message;
    }
}
