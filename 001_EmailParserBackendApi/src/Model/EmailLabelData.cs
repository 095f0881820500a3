/*
 * Pairs an email uid with its label; color starts Default, text empty.
 */
using System;

namespace EmailParserBackendApi.Model
{
    [Serializable]
    public class EmailLabelData
    {
        public string uid;
        public Email.LabelColor label_color = Email.LabelColor.Default;
        public string label_text = "";
    }
}
