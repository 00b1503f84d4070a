using System.Linq;

using PaymentProcessing.Data;

namespace PaymentProcessing.Models {
  /// <summary>
  /// Lookup item class for passing multiple attributes
  /// from lookup table down to forms
  /// </summary>
  public class LookupItem : IDataItem {
    /// <summary>
    /// Initializes a new instance of the <see cref="LookupItem"/> class.
    /// </summary>
    public LookupItem() : this(0, string.Empty, string.Empty, false) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="LookupItem"/> class.
    /// </summary>
    /// <param name="id">Lookup Id.</param>
    /// <param name="code">Lookup Code.</param>
    public LookupItem(int id, string code) : this(id, code, code, false) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="LookupItem"/> class.
    /// </summary>
    /// <param name="id">Lookup Id.</param>
    /// <param name="code">Lookup Code.</param>
    /// <param name="description">Lookup Description.</param>
    public LookupItem(int id, string code, string description) : this(id, code, description, false) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="LookupItem"/> class.
    /// </summary>
    /// <param name="id">Lookup Id.</param>
    /// <param name="code">Lookup Code.</param>
    /// <param name="description">Lookup Description.</param>
    /// <param name="inactive">Is lookup inactive?</param>
    public LookupItem(int id, string code, string description, bool inactive) {
      // Every constructor chains here. The two-argument form passes code as the description too,
      // so such an item displays its code.
      Id = id;
      Code = code;
      Description = description;
      Inactive = inactive;
    }

    // properties
    /// <summary>
    /// Gets or sets Lookup ID.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets Lookup Code.
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets Lookup Description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether gets or sets Inactive property.
    /// Lookup isactive/inactive.
    /// </summary>
    public bool Inactive { get; set; }

    /// <summary>
    /// ToString override.
    /// </summary>
    /// <returns>Description.</returns>
    public override string ToString() {
      // Windows Forms list controls show ToString, so bound lookups display Description. The
      // parameterless constructor gives an empty string, but a null set later is returned as null.
      return Description;
    }
  }
}
