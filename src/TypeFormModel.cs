/*
 * Plain data classes shaped like the JSON of the forms API. TypeFormModel is the root of a form
 * definition, holding settings, fields, hidden field names and logic rules. TypeFormModelResult is
 * read from the response in BuildNew, and WebHookBuilderModel is written as the request body in
 * BuildWebHook. Property names are kept lowercase or snake_case so Json.NET's default naming
 * produces the wire names without attributes.
 */
using System;
using System.Collections.Generic;

namespace Portals.Models
{
    public class Workspace
    {
        public string href { get; set; }
    }

    public class Meta
    {
        public bool allow_indexing { get; set; }
    }

    public class Self
    {
        public bool enabled { get; set; }
        public string message { get; set; }
        public List<string> recipients { get; set; }
        public string subject { get; set; }
    }

    public class Notifications
    {
        public Self self { get; set; }
    }

    public class Settings
    {
        public string language { get; set; }
        public string progress_bar { get; set; }
        public Meta meta { get; set; }
        public bool hide_navigation { get; set; }
        public bool is_public { get; set; }
        public bool is_trial { get; set; }
        public bool show_progress_bar { get; set; }
        public bool show_typeform_branding { get; set; }
        public bool are_uploads_public { get; set; }
        public bool show_time_to_complete { get; set; }
        public Notifications notifications { get; set; }
    }
    public class Validations
    {
        public bool required { get; set; }
    }
    public class Field
    {
        public string title { get; set; }
        /// <summary>
        /// The @ prefix lets the keyword ref serve as a property name; it serializes as "ref".
        /// </summary>
        public string @ref { get; set; }
        /// <summary>
        /// Declared as the empty base type. When serializing, Json.NET writes the members of the
        /// runtime subclass (ChoiceProperties or SubProperties), but deserializing into Field
        /// yields a bare Properties with no data.
        /// </summary>
        public Properties properties { get; set; }
        public Validations validations { get; set; }
        public string type { get; set; }
    }

    public class Properties
    {
        
    }

    public class ChoiceProperties:Properties
    {
        public bool randomize { get; set; }
        public bool allow_multiple_selection { get; set; }
        public bool allow_other_choice { get; set; }
        public bool vertical_alignment { get; set; }
        public List<Choice> choices { get; set; }
    }
    public class SubProperties:Properties
    {
        public string description { get; set; }
        public string shape { get; set; }
        /// <summary>
        /// Nullable so an unset step count serializes as null rather than 0.
        /// </summary>
        public int? steps { get; set; }
    }

    public class Choice
    {
        public string @ref { get; set; }
        public string label { get; set; }
    }

    public class Links
    {
        public string display { get; set; }
    }

    public class TypeFormModel
    {
        public TypeFormModel()
        {
            // Pre-creates the nested settings chain down to the recipient list so callers can
            // assign values without null checks. fields and logic stay null and are written as
            // null under default serialization.
            hidden = new List<string>();
            workspace = new Workspace();
            settings = new Settings();
            settings.meta = new Meta();
            settings.notifications = new Notifications();
            settings.notifications.self = new Self();
            settings.notifications.self.recipients = new List<string>();
        }
        public string title { get; set; }
        public string type { get; set; }
        public Workspace workspace { get; set; }
        public Settings settings { get; set; }
        public List<Field> fields { get; set; }
        public List<string> hidden { get; set; }
        public List<Logic> logic { get; set; }
    }

    /// <summary>
    /// Inside Portals.Models this class takes precedence over System.Action from the using
    /// directive, so code here that means the delegate must write System.Action.
    /// </summary>
    public class Action
    {
        public string action { get; set; }
        public Details details { get; set; }
        public Condition condition { get; set; }
    }

    public class Var
    {
        public string type { get; set; }
        public string value { get; set; }
        public string op { get; set; }
    }

    public class Condition
    {
        public string op { get; set; }
        public List<ConditionVar> vars { get; set; }
    }

    /// <summary>
    /// Second nesting level of a logic condition; a condition holds ConditionVar items, each of which may
    /// group further Var leaves with its own op.
    /// </summary>
    public class ConditionVar
    {
        public string type { get; set; }
        public string value { get; set; }
        public string op { get; set; }
        public List<Var> vars { get; set; }
    }

    public class Details
    {
        public To to { get; set; }
    }

    /// <summary>
    /// One logic entry ties a ref to the list of actions, each with its own condition, that apply
    /// to it.
    /// </summary>
    public class Logic
    {
        public string type { get; set; }
        public string @ref { get; set; }
        public List<Action> actions { get; set; }
    }
    public class TypeFormModelResult
    {
        /// <summary>
        /// BuildNew fills this from a 201 Created response, and id holds the new form's id.
        /// </summary>
        public string id { get; set; }
        public Links _links { get; set; }
    }

    /// <summary>
    /// Serialized as the PUT body in BuildWebHook, where enabled is always set to true.
    /// </summary>
    public class WebHookBuilderModel
    {
        public string  url { get; set; }
        public bool enabled { get; set; }
    }
}
