/*
 * Defines a byte-backed enum whose members take implicit values from zero upward in declared
 * order.
 */
namespace AI.Enterprise.IssueTracker.Entities
{
    public enum FieldType : byte
    {
        /// <summary>
        /// Unknown is zero, so it is the default value of any unassigned FieldType.
        /// </summary>
        Unknown,
        Date,
        DateTime,
        Number,
        Text,
        TextArea,
        Url,
        CheckBox,
        ListBox,
        RadioButtons,
        ComboBox,
        ComboBoxGroup,
        Attachment,
        Tags,
        User,
        Project,
        TicketType,
        Priority,
        Version
    }
}
