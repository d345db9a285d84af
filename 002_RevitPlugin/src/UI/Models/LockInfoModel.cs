namespace RevitPlugin.UI.Models
{
    internal class LockInfoModel
    {
        public LockInfoModel(int ownerId, string firstName, string lastName)
        {
            OwnerId = ownerId;
            FirstName = firstName;
            LastName = lastName;
        }

        public int OwnerId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// Display text joins first and last name with a single space; OwnerId is not shown.
        /// </summary>
        public override string ToString()
        {
            return "Locked by " + FirstName + " " + LastName;
        }

    }
}
