/*
 * Holds the settings of one kind of column element: its type, design ID, whether the design is
 * composite, a proba value, length limits, a margin factor and default cross-section dimensions.
 * Each private field has [SerializeField], so Unity serialization stores it even though it is
 * private. Every field has a plain getter and setter, and the constructor sets all ten at once, in
 * declaration order, with no checks.
 */
using UnityEngine;

[System.Serializable]
public class ScpColumnElementPreset
{
  [SerializeField] private string elementName;
  /// <summary>
  /// ScpSimpleColumnPreset.GetMinPossibleLength and GetMaxPossibleLength filter on this: END
  /// elements are left out for middle pieces and MIDDLE elements for end pieces. A type that is
  /// neither counts for both kinds.
  /// </summary>
  [SerializeField] private EColumnElementType elementType;
  [SerializeField] private int designID;
  [SerializeField] private bool isCompositeDesign;
  [SerializeField] private float proba;
  /// <summary>
  /// Nothing here keeps minLength &lt;= defaultLength &lt;= maxLength. The setters accept any
  /// value.
  /// </summary>
  [SerializeField] private float minLength;
  [SerializeField] private float maxLength;
  [SerializeField] private float defaultLength;
  /// <summary>
  /// ScpColumnElementInstance multiplies an element's length by a margin factor to get the column
  /// space it takes. For example, length 2 with factor 1.1 takes 2.2, or 1.1 for an end element in
  /// FULL_LENGTH mode, where the space is halved.
  /// </summary>
  [SerializeField] private float marginFactor;
  [SerializeField] private Vector2 defaultDimensions;

  #region Accessors
  public string GetElementName() { return elementName; }
  public void SetElementName(string elementName) { this.elementName = elementName; }

  public EColumnElementType GetElementType() { return elementType; }
  public void SetElementType(EColumnElementType elementType) { this.elementType = elementType; }

  public int GetDesignID() { return designID; }
  public void SetDesignID(int designID) { this.designID = designID; }

  public bool GetIsCompositeDesign() { return isCompositeDesign; }
  public void SetIsCompositeDesign(bool isCompositeDesign) { this.isCompositeDesign = isCompositeDesign; }   

  public float GetProba() { return proba; }
  public void SetProba(float proba) { this.proba = proba; }

  public float GetMinLength() { return minLength; }
  public void SetMinLength(float minLength) { this.minLength = minLength; }

  public float GetMaxLength() { return maxLength; }
  public void SetMaxLength(float maxLength) { this.maxLength = maxLength; }

  public float GetDefaultLength() { return defaultLength; }
  public void SetDefaultLength(float defaultLength) { this.defaultLength = defaultLength; }

  public float GetMarginFactor() { return marginFactor; }
  public void SetMarginFactor(float margin) { this.marginFactor = margin; }

  public Vector2 GetDefaultDimensions() { return defaultDimensions; }
  public void SetDefaultDimensions(Vector2 defaultDimensions) { this.defaultDimensions = defaultDimensions; }
  #endregion

  public ScpColumnElementPreset(string elementName, EColumnElementType elementType, int designID, bool isCompositeDesign, float proba, float minLength, float maxLength, float defaultLength, float marginFactor, Vector2 defaultDimensions)
  {
    this.elementName = elementName;
    this.elementType = elementType;
    this.designID = designID;
    this.isCompositeDesign = isCompositeDesign;
    this.proba = proba;
    this.minLength = minLength;
    this.maxLength = maxLength;
    this.defaultLength = defaultLength;
    this.marginFactor = marginFactor;
    this.defaultDimensions = defaultDimensions;
  }
}
