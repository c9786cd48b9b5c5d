using System;
using Lanvilor.dNav.Interfaces.General;

namespace dNav.Screens.BGReading
{
    /// <summary>
    /// Helper class for dealing with progress bar images indentifiers.
    /// 
    /// Provides functions that compute progress bar image names based on the number of the current step the
    /// patient is on, which therapy regimen the patient is on, the current event upon which we are computing
    /// therapy, and whether the current bg is low or not.
    /// </summary>
    public static class ProgressBarHelper
    {
        /// <summary>
        /// Returns the progress bar image name for step 1 of the BG reading events (with 4 or 5
        /// steps).
        /// </summary>
        /// <param name="regimen"></param>
        /// <returns></returns>
        public static string GetProgressBarForStep1(Regimen regimen)
        {         
            var suffix = "";

            // we are not setting the progress bar variant for high and low events as those can be 
            // ignored if we are not supposed to be showing color variants (based on whether or not
            // ConfigConstants.E1to4_ProgressBarImages is set (to "_green") or blank (default, which equals
            // no special progress edits). 
            //
            var numSteps = regimen == Regimen.Regimen4 ? 5 : 4;

            // The step count comes only from the regimen: regimen 4 (carbs) has 5 steps and every
            // other regimen has 4.
            if (numSteps == 4)
            {
                // Matching is case-insensitive, so "Green" and "green" both select "__green". The
                // setting must not be null, since ToLower is called on it directly.
                switch (ConfigConstants.E1to4_ProgressBarImages.ToLower())
                {
                    case "green": suffix = "__green"; break;
                    case "green2": suffix = "__green2"; break;
                    case "greenbar": suffix = "__greenbar"; break;
                    case "greenbaradjust": suffix = "__greenbaradjust"; break;
                    case "original": suffix = ""; break;
                    default: suffix = ""; break;  // don't change base image
                }
            }

            if (numSteps == 5)
            {
                // The 5-step images exist only in the base and "greenbaradjust" variants, so other
                // colour settings are ignored here.
                switch (ConfigConstants.E1to4_ProgressBarImages.ToLower())
                {
					case "greenbaradjust": suffix = "__greenbaradjust"; break;
					case "original": suffix = "";  break;  
					default: suffix = ""; break;  // don't change base image
                }
            }

            // A 4-step regimen with the setting "green" gives "progress_bar_step_1_of_4__green";
            // step 1 never carries dose or carb suffixes.
            return string.Format("progress_bar_step_1_of_{0}{1}", numSteps, suffix);
        }

        /// <summary>
        /// Returns the progress bar image name for steps 2 through 5 (or 4) of the the BG reading events (with 4 or 5
        /// steps).
        /// </summary>
        /// <param name="step"></param>
        /// <param name="regimen"></param>
        /// <param name="eventType"></param>
        /// <param name="isLowGlucose"></param>
        /// <returns></returns>
        public static string GetProgressBarForSteps2Thru5(int step, Regimen regimen, PatientHistoryEventType eventType, bool isLowGlucose) {

            // establish whether the dose amount when coming out of this event would be non-zero
            //
            var hasNonZeroDoseAmount = false;

            // Only regimen 4 counts carbs, at its meals, so for every other regimen this stays
            // false and no carb suffix is ever added.
            var hasCorrectionCarbAmount = (regimen == Regimen.Regimen4) && 
                                          (eventType == PatientHistoryEventType.Breakfast ||
                                           eventType == PatientHistoryEventType.Lunch ||
                                           eventType == PatientHistoryEventType.Dinner);

            // The regimen's dosing events add to the dose; any other event selects the "_no_dose"
            // image.
            hasNonZeroDoseAmount = Constants.IsDosingEventForRegimen(eventType, regimen);

            //  override the dose amount if the item is a low glucose item, since in that case the dose will always be zero
            //
            hasNonZeroDoseAmount = hasNonZeroDoseAmount && !isLowGlucose;

            // establish the total number of steps possible, given the therapy regimen, which we need
            // in order to get the appropriate image name
            //
            var numSteps = (regimen == Regimen.Regimen4) ? 5 : 4;

            // determine whether the two types of optional graphics will need to be overriden, resulting
            // in the use of a different image (with a suffix)
            //
			var noDoseSuffix = hasNonZeroDoseAmount ? "" : "_no_dose";
			// Carb suffix applies only to the 5-step regimen 4 flow, and a low glucose
			// always drops carbs even for a correcting or bolus event. Suffixes join in the order
			// carbs, dose, colour, so a low breakfast at step 3 with "greenbaradjust" gives
			// "progress_bar_step_3_of_5_no_carbs_no_dose__greenbaradjust".
			var noCarbSuffix = ((regimen == Regimen.Regimen4) && 
                                (!hasCorrectionCarbAmount || isLowGlucose)) ? "_no_carbs" : "";
            
			var progressBarColorVariant = "";
			if (numSteps == 4)
			{
				switch (ConfigConstants.E1to4_ProgressBarImages.ToLower())
				{
					case "green": progressBarColorVariant = "__green"; break;
					case "green2": progressBarColorVariant = "__green2"; break;
					case "greenbar": progressBarColorVariant = "__greenbar"; break;
					case "greenbaradjust": 
						progressBarColorVariant = "__greenbaradjust"; 
						// With "greenbaradjust", step 2 of a low-glucose reading always uses the
						// no-dose image, whatever the event type.
						if (step == 2 && isLowGlucose)
						{
							noDoseSuffix = "_no_dose";							
						}
						break;
					case "original": progressBarColorVariant = ""; break;
					default: progressBarColorVariant = ""; break;  // don't change base image
				}
			}
			if (numSteps == 5)
			{
				// The 5-step flow recognises only "greenbaradjust"; "green", "green2" and
				// "greenbar" fall to default and keep the base image.
				switch (ConfigConstants.E1to4_ProgressBarImages.ToLower())
				{
					case "greenbaradjust": 
						progressBarColorVariant = "__greenbaradjust"; 
						// With "greenbaradjust", step 2 of a low-glucose reading in the 5-step
						// flow always uses both the no-carbs and no-dose images.
						if (step == 2 && isLowGlucose)
						{
							noCarbSuffix = "_no_carbs";
							noDoseSuffix = "_no_dose";
						}
						break;
					case "original": progressBarColorVariant = ""; break;
					default: progressBarColorVariant = ""; break;  // don't change base image
				}
                              
			}


			// put it all together
            //
			return string.Format("progress_bar_step_{0}_of_{1}{2}{3}{4}", step, numSteps, noCarbSuffix, noDoseSuffix, progressBarColorVariant);
        }
    }
}
