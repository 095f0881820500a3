using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;

namespace EmailParserFrontendApp.ApiClient.Model.Parsers
{
    /// <summary>
    /// Parser/filter. 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Parsers", Name="Parser")]
    public class Parser : Item
    {        
        [OptionalField()]
        private int applied_to_emails_from_emailsource_or_filter_idField;

        [DataMemberAttribute()]

        public int applied_to_emails_from_emailsource_or_filter_id
        {
            get
            {
                return this.applied_to_emails_from_emailsource_or_filter_idField;
            }
            set
            {
                if ((this.applied_to_emails_from_emailsource_or_filter_idField.Equals(value) != true))
                {
                    this.applied_to_emails_from_emailsource_or_filter_idField = value;
                    this.RaisePropertyChanged(StringResources.Get(160011));
                }
            }
        }
    }

}
