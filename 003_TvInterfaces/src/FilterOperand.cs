namespace WELTETIX.TV
{
  /// <summary>
  /// FilterOperand enumaration.
  /// </summary>
  public enum FilterOperand
  {
    /// <summary>
    /// Operand undefined.
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// And operand.
    /// </summary>
    AND = 1,

    /// <summary>
    /// Or operand.
    /// </summary>
    OR = 2,

    /// <summary>
    /// Not operand.
    /// </summary>
    NOT = 3,
    /// <summary>
    /// Equal_To shares AND's value 1 and AndNot shares NOT's 3. A switch on the value cannot tell
    /// them apart.
    /// </summary>
    None = Undefined, And = AND, Equal_To = AND, Or = OR, AndNot = NOT
  }
}
