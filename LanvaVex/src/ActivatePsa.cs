/*
 * Asks the activation service for a code built from the activation data and writes that code to
 * the SD card at SDpath. The caller hears the outcome only through the onSuccess or onFailure
 * callback, each given a localized message. The wait callback is set true before the server
 * request and false after it, so it covers the request but not the card write. Only an OK result
 * leads to a write, and only a write that returns true leads to success.
 */
using System;

namespace LanvaVex
{
    public class ActivatePsa
    {
        public void Activate(PaKonfortActivationdata activationdata, string SDpath, Action<string> onSuccess, Action<string> onFailure, Action<bool> wait)
        {
            Logger.Write("GetPSACodeThread");
            // Starts empty and is filled by reference by GetPAGenericAC; its value is used only in
            // the OK branch.
            string s = "";
            wait(true);
            ActivationErrors error = UpdateSearcher.GetPAGenericAC(activationdata.Serial, activationdata.Cliente, activationdata.PIva, activationdata.RichiediDidattica, ref s, activationdata.PostalCode, activationdata.CountryCode);
            wait(false);
            switch (error)
            {
                case ActivationErrors.OK:
                    {
                        bool ok = false;
                        try
                        {
                            Logger.Write("GetPSACodeThread:Writing to SD");
                            // The code is stored under the firmware content key. A false return
                            // and a caught exception both end in the IDS_CANTSAVE failure.
                            ok = BralaNix.SdCardManager.WriteKupd(SDpath, BralaNix.SdCardContent.sd_content_fw, s);
                        } catch (Exception e)
                        {
                            Logger.Write("catched exception: {0}", e.Message);
                            ok = false;
                        }
                        if (ok)
                        {
                            onSuccess(Lang.GetLangString("IDS_OPERATIONOK"));
                        }
                        else
                        {
                            Logger.Write("GetPSACodeThread:SD Write failed");
                            onFailure(Lang.GetLangString("IDS_CANTSAVE"));
                        }
                    }
                    break;
                case ActivationErrors.CONNECTION:
                    onFailure(Lang.GetLangString("IDS_SERVERCONNECTIONFAILED"));
                    break;
                case ActivationErrors.WRONGPOSTALCODE:
                    onFailure(Lang.GetLangString("IDS_INVALIDZIP"));
                    break;
                // Every error other than OK, CONNECTION and WRONGPOSTALCODE gets the IDS_NOINDEX
                // message.
                default:
                    onFailure(Lang.GetLangString("IDS_NOINDEX"));
                    break;
            }
        }
    }
}
