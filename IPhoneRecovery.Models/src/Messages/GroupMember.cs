namespace IPhoneRecovery.Models.Messages
{
    /// <summary>
    /// A group_member row: the address of one member of a conversation.
    /// </summary>
    public class GroupMember
    {
        public string Address { get; set; }

        public string Country { get; set; }
    }
}
