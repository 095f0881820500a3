/*
 * Runs the child actions once per position across several multi-valued fields of the email being
 * processed. RunSpecific first lifts the named fields out of the email's field list and finds the
 * largest number of values any of them holds. For each position it then adds back one value per
 * field and runs the children. After each pass the named fields are taken out again, and after the
 * last pass all their original values are added back. A field with fewer values repeats its last
 * value in the later passes.
 */
using System;
using EmailParserBackendApi.InternalServices;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model.Actions
{
[Serializable]
[DataContract]
public class ActionRepeat : Action
{
// Default Constructor
public ActionRepeat()
{
}

/// <summary>
/// Names of the fields to iterate over. RunSpecific throws when the list is null or empty.
/// </summary>
[DataMember]
public List<string> iterate_on_these_fields
{
    get;
    set;
}

protected override void OnDeserializedSpecific()
{
// A list missing after deserialization becomes empty, so the action fails with its own message at
// run time.
if (iterate_on_these_fields == null) { iterate_on_these_fields = new List<string>(); }
}

protected override void RunSpecific()
{
    if (iterate_on_these_fields == null || iterate_on_these_fields.Count == 0)
    {
        throw new Exception("ActionRepeat: iterate_on_these_fields must be defined");
    }

    // Extraction also takes these fields out of the email. Each pass therefore starts with them
    // absent, and the children see only the single values added for that pass.
    FieldValueList fields_to_be_iterated = ExtractTheFieldsToBeIterated(iterate_on_these_fields, InternalServices.EmailProcessor.email_being_processed.fields);
    int maximum_number_of_values = DetermineMaximumNumberOfValues(fields_to_be_iterated, iterate_on_these_fields);

    // Passes are numbered from 1. With a maximum of 0 the loop is skipped and the original values
    // are simply added back after it.
    for (int iterator = 1; iterator <= maximum_number_of_values; iterator++)
    {
        FieldValueList field_values_for_the_current_iteration = ExtractTheValuesForTheIterator(fields_to_be_iterated, iterator);
        InternalServices.OutputHandler.SendMessage
            ("", OutputHandler.MessageType.general);
        InternalServices.OutputHandler.SendMessage
            ("", OutputHandler.MessageType.general);
        InternalServices.OutputHandler.SendMessage
            ("Iterating: " + iterator.ToString() + " whereby max is " + maximum_number_of_values.ToString(), OutputHandler.MessageType.general);
        InternalServices.OutputHandler.SendMessage
            ("", OutputHandler.MessageType.table_extracted_fields, field_values_for_the_current_iteration, null,
            InternalServices.EmailProcessor.email_being_processed);

        try 
        {
            // Puts this pass's single value of each iterated field into the email before the
            // children run.
            InternalServices.EmailProcessor.email_being_processed.fields.AddValues(field_values_for_the_current_iteration);
            RunChildActions();
        } 
        catch (Exception e)
        {
            // A thread abort is rethrown so that stopping the processing also stops the loop. Any
            // other failure is logged, and the next pass still runs.
            if (e.GetType() == typeof(System.Threading.ThreadAbortException)) { throw; }

            // Prefers the inner exception's message when there is one, since it usually carries
            // the real cause.
            if (e.InnerException != null)
            {
                InternalServices.OutputHandler.SendMessage
                ("Run of an iteration failed with exception: " + e.InnerException.Message, OutputHandler.MessageType.error);
            } else
            {
                InternalServices.OutputHandler.SendMessage
                    ("Run of an iteration failed with exception: " + e.Message, OutputHandler.MessageType.error);
            }
        }
        finally
        {
            // Called for its side effect: it removes this pass's values from the email again so
            // the next pass can add fresh ones. The returned list is discarded.
            FieldValueList _4 = ExtractTheFieldsToBeIterated(iterate_on_these_fields, InternalServices.EmailProcessor.email_being_processed.fields);
        }
    }

    // Adds back every original value of the iterated fields once all passes are done.
    InternalServices.EmailProcessor.email_being_processed.fields.AddValues(fields_to_be_iterated);
}

private FieldValueList ExtractTheFieldsToBeIterated(List<string> iterate_on_these_fields, FieldValueList input_fields)
{
    FieldValueList field_values_to_be_iterated = new FieldValueList();
    foreach (string field_to_be_iterated in iterate_on_these_fields)
    {
        field_values_to_be_iterated.AddValues(field_to_be_iterated, input_fields.GetValues(field_to_be_iterated));
        input_fields.RemoveField(field_to_be_iterated);
    }
    return field_values_to_be_iterated;
}

/// <summary>
/// Takes the largest value count among the named fields that were found. For example, A with 3
/// values and B with 1 value gives 3.
/// </summary>
private int DetermineMaximumNumberOfValues(FieldValueList field_values_to_be_iterated, List<string> iterate_on_these_fields)
{
    int maximum_number_of_values = 0; // Starting by assuming no value yet so far
    List<string> field_names = field_values_to_be_iterated.GetFieldNames();
    foreach (string field_name_to_be_iterated in iterate_on_these_fields)
    {
        if (field_names.Exists(x => x.Equals(field_name_to_be_iterated)))
        {
            int number_of_values_for_this_field = field_values_to_be_iterated.GetValues(field_name_to_be_iterated).Count();
            if (number_of_values_for_this_field > maximum_number_of_values)
            {
                maximum_number_of_values = number_of_values_for_this_field;
            }
        }
    }
    return maximum_number_of_values;
}

private FieldValueList ExtractTheValuesForTheIterator(FieldValueList field_values_to_be_iterated, int iterator)
{
    FieldValueList field_values_for_the_current_iteration = new FieldValueList();
    foreach (string field_name_to_be_iterated in field_values_to_be_iterated.GetFieldNames())
    {
        string field_value_for_this_iteration;
        var possible_values_for_that_field = field_values_to_be_iterated.GetValues(field_name_to_be_iterated);

        // Example with A=[a1,a2,a3] and B=[b1]: pass 2 yields A=a2 and B=b1, and pass 3 yields
        // A=a3 and B=b1.
        if (iterator <= possible_values_for_that_field.Count())
        {
            field_value_for_this_iteration = possible_values_for_that_field[iterator -1]; // -1 because the iterator starts from 1
        } else
        {
            // If there are less fields for the current field than the iterator value, then simply take the last one
            field_value_for_this_iteration = possible_values_for_that_field.Last();
        }
        field_values_for_the_current_iteration.AddValue(field_name_to_be_iterated, field_value_for_this_iteration);
    }
    return field_values_for_the_current_iteration;
}

public override List<string> ActionGetAddedFields()
{
    // Adds no new field names, because it only re-adds values of fields that already existed.
    return new List<string>();
}
public override void OnFinishedProcessingABatchOfEmailsSpecific()
{
}
public override void OnFinishedProcessingAnEmailSpecific()
{
}
protected override void DisposeSpecific()
{
}
}
}
