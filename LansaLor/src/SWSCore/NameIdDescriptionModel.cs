namespace LansaLor.SWSCore
{
    /// <summary>One choice of a lookup list, as bound to a drop-down.</summary>
    public class NameIdDescriptionModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
