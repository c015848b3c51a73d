/*
 * Property classes modelling a Typeform webhook payload. The root holds event identifiers and a
 * form response, which carries hidden values, the form definition and a list of answers.
 */
using System;
using System.Collections.Generic;

namespace Portals.Models.TypeForm
{
    /// <summary>
    /// Only the email hidden value is mapped.
    /// </summary>
    public class Hidden
    {
        public string email { get; set; }
    }

    public class To
    {
        public string type { get; set; }
        public string value { get; set; }
    }

    public class Properties
    {
        /// <summary>
        /// The class has no members, so a properties object carries no data here.
        /// </summary>
        public Properties()
        {

        }
    }

    public class Choice
    {
        public string id { get; set; }
        public string label { get; set; }
        public List<string> labels { get; set; }
    }

    public class Definition
    {
        public string id { get; set; }
        public string title { get; set; }
        public List<Field> fields { get; set; }
    }

    public class ChoiceLabel
    {
        public string label { get; set; }
    }

    public class Answer
    {
        public string type { get; set; }
        public Choice choice { get; set; }
        public Field field { get; set; }
        public Choices choices { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Nullable, so a missing number stays null rather than reading as zero.
        /// </summary>
        public decimal? number { get; set; }
    }

    public class FormResponse
    {
        public string form_id { get; set; }
        public string token { get; set; }
        /// <summary>
        /// Non-nullable, so an absent timestamp leaves DateTime.MinValue rather than null.
        /// </summary>
        public DateTime landed_at { get; set; }
        public DateTime submitted_at { get; set; }
        public Hidden hidden { get; set; }
        public Definition definition { get; set; }
        public List<Answer> answers { get; set; }
    }

    public class TypeFormWebHookModel
    {
        public string event_id { get; set; }
        public string event_type { get; set; }
        public FormResponse form_response { get; set; }
    }




    /// <summary>
    /// Holds only a label list, unlike Choice, which also has an id and a single label.
    /// </summary>
    public class Choices
    {
        public List<string> labels { get; set; }
    }
}
