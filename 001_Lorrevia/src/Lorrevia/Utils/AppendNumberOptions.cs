namespace Lorrevia.Utils {
  /// <summary>How GameMath.AppendNumber writes a number.</summary>
  public enum AppendNumberOptions {
    None,
    /// <summary>'+' before a positive number (XP gains).</summary>
    SignedNumber,
    /// <summary>'+' before a positive number (resource gains).</summary>
    ShowPlusSign,
    /// <summary>The number continues a previous one ("1h 01m"): padded with zeros to the given digits.</summary>
    StartWithComma,
    /// <summary>A space before the number.</summary>
    LeadingSpace
  }
}
