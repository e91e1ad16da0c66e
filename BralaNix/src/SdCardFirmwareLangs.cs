/*
 * Presents the language part of a firmware image as its own content, delegating the card read to
 * an inner SdCardFirmware and reporting that firmware's VersionLanguage as its version. Its
 * ContentType is the FW or FW744 tag, not FW744_LANGS. Versions compare as whole numbers, and
 * comparing with another content uses only that content's VersionStr.
 */
namespace BralaNix {
  class SdCardFirmwareLangs: SdCardContent {
    
    private readonly SdCardFirmware _SdCardFirmware;
    
    public SdCardFirmwareLangs(string sd_root, SdCardManager.PRODUCT_TYPE product_type) : 
        base((product_type == SdCardManager.PRODUCT_TYPE.KONFORT_744) ? SdCardContent.sd_content_fw744 : SdCardContent.sd_content_fw, sd_root) {
      this._SdCardFirmware = new SdCardFirmware(sd_root, product_type);
    }
    
    public override string VersionStr {
      get {
        return this._SdCardFirmware.VersionLanguage;
      }
    }
    
    public override string VersionLongStr {
      get {
        return this.VersionStr;
      }
    }
    
    public override string[] LanguageList {
      get {
        // Returns null rather than an empty array, so callers must check before iterating.
        return null;
      }
    }
    
    /// <summary>
    /// Returns -1 when this version is lower and 1 when it is higher, the same sign as
    /// the other content types; unparsable values count as 0.
    /// </summary>
    public override int CompareVersion(string ver) {
      long v1;
      if (!long.TryParse(ver, out v1)) {
        v1 = 0;
      }
      long v2;
      if (!long.TryParse(this.VersionStr, out v2)) {
        v2 = 0;
      }
      if (v1 == v2) {
        return 0;
      }
      if (v1 > v2) {
        return -1;
      }
      return 1;
    }
    
    public override bool Read() {
      return this._SdCardFirmware.Read();
    }
    
    public override int CompareVersion(SdCardContent other) {
      return this.CompareVersion(other.VersionStr);
    }
  }
}
