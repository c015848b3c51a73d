/*
 * Property classes shaped like a Typeform form definition, rooted at TypeFormNewMode. That root
 * bundles workspace and theme links, settings, welcome and thank-you screens, fields, logic rules
 * and display links, and each nested class maps one sub-object.
 */
using System;
using System.Collections.Generic;

namespace Portals.Models.TypeForms
{
    /// <summary>
    /// Holds only a link reference, not the workspace contents.
    /// </summary>
    public class Workspace
    {
        public string href { get; set; }
    }

    public class Theme
    {
        public string href { get; set; }
    }

    public class Meta
    {
        public bool allow_indexing { get; set; }
    }

    /// <summary>
    /// Notification settings: enabled flag, recipient list, subject and message text.
    /// </summary>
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



    /// <summary>
    /// progress_bar is a free string and show_progress_bar is a separate boolean. Every boolean
    /// here is false unless set.
    /// </summary>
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


    public class Attachment
    {
        public string type { get; set; }
        public string href { get; set; }
        public Properties properties { get; set; }
    }
    public class Choice
    {
        /// <summary>
        /// The @ prefix lets the C# keyword ref serve as the property name; the member is still
        /// called ref.
        /// </summary>
        public string @ref { get; set; }
        public string label { get; set; }
    }


    public class Validations
    {
        /// <summary>
        /// False unless set, so a field counts as optional by default.
        /// </summary>
        public bool required { get; set; }
    }

    public class Field
    {
        /// <summary>
        /// type is a free string, so no set of field kinds is enforced in this class.
        /// </summary>
        public string title { get; set; }
        public string @ref { get; set; }
        public Properties properties { get; set; }
        public Validations validations { get; set; }
        public string type { get; set; }
    }





    public class Details
    {
        /// <summary>
        /// Reuses the To type from the webhook namespace, hence the full qualification.
        /// </summary>
        public Portals.Models.TypeForm.To to { get; set; }
    }

    /// <summary>
    /// ConditionVar can hold a list of Var, but Var holds none, so condition variables nest at most two
    /// levels deep.
    /// </summary>
    public class ConditionVar
    {
        public string type { get; set; }
        public string value { get; set; }
        public string op { get; set; }
        public List<Var> vars { get; set; }
    }

    /// <summary>
    /// Each op here and in the other condition classes is a free string, and no operator set is
    /// checked.
    /// </summary>
    public class Var
    {
        public string type { get; set; }
        public string value { get; set; }
        public string op { get; set; }
    }

    /// <summary>
    /// Pairs one op string with a list of ConditionVar entries.
    /// </summary>
    public class Condition
    {
        public string op { get; set; }
        public List<ConditionVar> vars { get; set; }
    }

    public class Logic
    {
        public string type { get; set; }
        public string @ref { get; set; }
        public List<Action> actions { get; set; }
    }

    public class Links
    {
        public string display { get; set; }
    }

    /// <summary>
    /// Root of the form definition. Each list is null until assigned, because no constructor
    /// creates them.
    /// </summary>
    public class TypeFormNewMode
    {
        public string type { get; set; }
        public string title { get; set; }
        public Workspace workspace { get; set; }
        public Theme theme { get; set; }
        public Settings settings { get; set; }
        public List<ThankyouScreen> thankyou_screens { get; set; }
        public List<WelcomeScreen> welcome_screens { get; set; }
        public List<Field> fields { get; set; }
        public List<Logic> logic { get; set; }
        public Links _links { get; set; }
    }
}
