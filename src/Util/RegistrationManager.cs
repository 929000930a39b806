/*
 * Works out the licence state from values kept in the registry through RegistryManager.
 * CheckRegistrationStatus first rejects a stored last-run tick that lies in the future. It then
 * records the current tick and, on first run, creates the application key and the trial start.
 * After that it either validates a stored registration code or falls back to the trial period. A
 * registration code is a three-digit position followed by a hash of the application key, with two
 * validity characters inserted at that position. ValidateRegistrationCode repeats the code check
 * for values passed in, with no registry access or messages.
 */
using System;
using System.Linq;
using LiveAV;

namespace Util
{    
    public class RegistrationManager
    {
        public static RegistrationStatus CheckRegistrationStatus()
        {
            RegistryManager regInfo = new RegistryManager();

            string appKey = regInfo.Read(Constants.APPKEY_NAME); // Get APPKEY value from Registry
            string regKey = regInfo.Read(Constants.APPREGKEY_NAME); // Get REGKEY value from Registry
            string appInit = regInfo.Read(Constants.APPINIT_NAME); // Get APPINIT value from Registry
            string appRegistered = regInfo.Read(Constants.APPREG_NAME); // Get APPREG value from Registry
            string appLastRun = regInfo.Read(Constants.APPLASTRUN_NAME); // Get APPLASTRUN value from Registry           
            
            /**********************************************************************/
            /* User datetime backward check...check if system clock is modified   
               or tampered with   */
            /**********************************************************************/
            long lastRun = 0;
            // A missing or unparsable value leaves lastRun at 0, so a first run passes this check.
            long.TryParse(appLastRun, out lastRun);
            // A stored tick later than now means the clock was set back since the last run.
            if (lastRun > DateTime.UtcNow.Ticks)
            {
                LiveAV.Common.ShowNotification("Invalid Registration info detected.", "Error", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                return RegistrationStatus.Invalid_Registration;
            }
            
            /************************************************/
            /* Save tick of this run   */
            /************************************************/
            appLastRun = DateTime.UtcNow.Ticks.ToString();
            // The current tick is saved before any licence check, so the next run compares against
            // this one even when this run ends Expired or Invalid_Registration.
            if (!regInfo.Write(Constants.APPLASTRUN_NAME, appLastRun))
            {
                LiveAV.Common.ShowNotification("Unable to read/write configuration settings.", "Error", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                return RegistrationStatus.Not_Registered;
            }            

            // An empty key marks a first run; otherwise appInit keeps the stored trial start.
            if (string.IsNullOrEmpty(appKey))
            {
                /**********************************************************************/
                // Create application initial key if not in registry
                /**********************************************************************/
                appInit = DateTime.UtcNow.Ticks.ToString();
                // The key is built from the application id, two colons and the trial start tick,
                // so it depends on when this installation first ran; its length is MAXSIZE_APPKEY.
                appKey = CodeGenerator.GetUniqueNumericKeyOfLength(string.Format("{0}::{1}", Constants.APPID, appInit), Constants.MAXSIZE_APPKEY); // Generate Application key for registration code encryption                
                
                // Save application initial tick info
                if (!regInfo.Write(Constants.APPINIT_NAME, appInit))
                {
                    LiveAV.Common.ShowNotification("Unable to read/write configuration settings.", "Error", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                    return RegistrationStatus.Not_Registered;
                }

                // Save application unique key
                if (!regInfo.Write(Constants.APPKEY_NAME, appKey))
                {
                    LiveAV.Common.ShowNotification("Unable to read/write configuration settings.", "Error", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                    return RegistrationStatus.Not_Registered;
                }
            }

            /*************************************************************/
            /* Try licensed version of the software */
            /*************************************************************/
            if (regKey != null)
            {
                // Check license info
                // Convert first part of the Registration Code to extract the position of encrypted validity days
                string indexRegCode = regKey.Substring(0, 3);
                int index = 0;
                // The first three characters give the position where the validity characters were
                // inserted into the hash; a non-numeric prefix is an invalid registration.
                if (int.TryParse(indexRegCode, out index))
                {
                    // Extract the validity days
                    string validityDays = regKey.Substring(index + 3, 2);
                    if (!string.IsNullOrEmpty(validityDays))
                    {
                        // Generate the key to check Registration code
                        string regKeyToCheck = HashGenerator.GenerateHash(Constants.APPKEY_FORHASH, appKey);
                        // Rebuilds the expected code. With index 5 and validity "01", the two
                        // characters go in at hash position 5 and "005" is prepended, so in the
                        // full code they sit at position 8. That is index + 3, where they were
                        // read above.
                        regKeyToCheck = regKeyToCheck.Insert(index, validityDays);
                        regKeyToCheck = regKeyToCheck.Insert(0, string.Format("{0:000}", index));

                        // Compare the key extracted from Registry against generated key
                        if (!regKey.Equals(regKeyToCheck))
                        {
                            // A mismatch, such as a code issued for a different application key,
                            // is reported and rejected.
                            LiveAV.Common.ShowNotification("Invalid Registration info detected.", "Error", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                            return RegistrationStatus.Invalid_Registration;
                        }

                        // years receives a count of days, which the elapsed-days test below uses.
                        int years = 0;
                        int noOfYears = 0;

                        if (int.TryParse(validityDays, out noOfYears))
                        {
                            // Two digits are whole years of 365 days: "02" gives 730.
                            years = (365 * noOfYears);
                        }
                        else // Check if validity is "A" followed by a number of months
                        {
                            // A non-numeric pair starting with A in either case is read as A plus
                            // one digit counted in 31-day units: "A3" gives 93, and a non-digit
                            // second character gives 0.
                            char c = validityDays[0];
                            if (c.ToString().ToLower() == "a")
                            {
                                int.TryParse(validityDays[1].ToString(), out noOfYears);
                                years = noOfYears * 31;
                            }
                        }

                        // Zero, from "00" or an unrecognised pair, leaves no validity period and
                        // is treated as invalid.
                        if (years > 0)
                        {
                            // A matching code still needs the stored registration tick to measure
                            // its period from.
                            if (string.IsNullOrEmpty(appRegistered))
                            {
                                // Validation error...critical
                                LiveAV.Common.ShowNotification("Invalid Registration info detected.", "Error", System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Hand);
                                return RegistrationStatus.Invalid_Registration;
                            }

                            // check license validity period
                            long regTicks = 0;
                            // Ticks are stored from DateTime.UtcNow, so subtracting from UtcNow
                            // gives elapsed time on the same clock.
                            long.TryParse(appRegistered, out regTicks);
                            DateTime regDate = new DateTime(regTicks);
                            TimeSpan ts = DateTime.UtcNow - regDate;
                            // With years at 365, a licence registered more than 365 days ago is
                            // Expired; otherwise it is Registered.
                            if (ts.TotalDays > years)
                            {
                                return RegistrationStatus.Expired;
                            }

                            return RegistrationStatus.Registered;
                        }
                        else
                        {
                            LiveAV.Common.ShowNotification("Invalid Registration info detected.", "Error", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                            return RegistrationStatus.Invalid_Registration;
                        }
                    }
                    else
                    {
                        LiveAV.Common.ShowNotification("Invalid Registration info detected.", "Error", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                        return RegistrationStatus.Invalid_Registration;
                    }
                }
                else
                {
                    LiveAV.Common.ShowNotification("Invalid Registration info detected.", "Error", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                    return RegistrationStatus.Invalid_Registration;
                }
            }

            // check trial validity period
            long initTicks = 0;
            // A missing or unparsable trial start reads as tick 0, far in the past, so the trial
            // counts as Expired.
            long.TryParse(appInit, out initTicks);
            DateTime initDate = new DateTime(initTicks);
            
            // Reached only when no registration code is stored; more elapsed days than
            // MAXDAYS_TRIAL end the trial.
            if (((DateTime.UtcNow - initDate).TotalDays) > Constants.MAXDAYS_TRIAL)
            {
                return RegistrationStatus.Expired;
            }

            // A running trial reports Not_Registered, the same status returned for the failed
            // settings writes above.
            return RegistrationStatus.Not_Registered;
        }        

        /// <summary>
        /// Validate registration code
        /// </summary>
        /// <param name="registrationKey"></param>
        /// <param name="appKey"></param>
        /// <returns></returns>
        public static bool ValidateRegistrationCode(string registrationKey, string appKey)
        {
            // Check license info
            // Convert first part of the Registration Code to extract the position of encrypted validity days
            string indexRegCode = registrationKey.Substring(0, 3);
            int index = 0;
            // Same layout check as in CheckRegistrationStatus. The three-digit prefix locates the
            // two validity characters, which are put back into a fresh hash of appKey before the
            // whole strings are compared.
            if (int.TryParse(indexRegCode, out index))
            {
                // Extract the validity days
                string validityDays = registrationKey.Substring(index + 3, 2);
                if (!string.IsNullOrEmpty(validityDays))
                {
                    // Generate the key to check Registration code
                    string regKeyToCheck = HashGenerator.GenerateHash(Constants.APPKEY_FORHASH, appKey);
                    regKeyToCheck = regKeyToCheck.Insert(index, validityDays);
                    regKeyToCheck = regKeyToCheck.Insert(0, string.Format("{0:000}", index));

                    // Compare the key extracted from Registry against generated key
                    if (registrationKey.Equals(regKeyToCheck))
                    {
                        return true;
                    }
                }
                
            }

            // Returns false for a non-numeric prefix or any mismatch; this method does not test
            // the validity period for expiry.
            return false;
        }
    }
}
