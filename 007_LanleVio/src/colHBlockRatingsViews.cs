/*
 * Decodes a block's stored view code into four rating views (numeric, verbal, graphic and
 * pairwise), each tied to a scale index, and flags exactly one of them as primary. A view is
 * switched on when the code is divisible by its prime factor from RatingFactor. PrimaryScaleType
 * records the scale type of the primary view for ClsHBlock to read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LanleVio
{
    internal class ColHBlockRatingsViews
    {
        public List<ClsHBlockRatingView> RatingsViews = new();
        
        public ColHBlockRatingsViews(RatingTypes ratingtype, int iRatingsViews, int iVerbalScaleIndex, int iNumericScaleIndex,
            int iPairwiseScaleIndex)
        {
            RatingsViews.Clear();
            var numericView = new ClsHBlockRatingView(ScalesType.eST_Numeric, iNumericScaleIndex);
            RatingsViews.Add(numericView);
            var verbalView = new ClsHBlockRatingView(ScalesType.eST_Verbal, iVerbalScaleIndex);
            RatingsViews.Add(verbalView);
            // The graphic view always uses scale index 0.
            var graphicView = new ClsHBlockRatingView(ScalesType.eST_Graphic, 0);
            RatingsViews.Add(graphicView);
            var pairwiseView = new ClsHBlockRatingView(ScalesType.eST_Pairwise, iPairwiseScaleIndex);
            RatingsViews.Add(pairwiseView);
            // With code 15, numeric (3) and verbal (5) are on and graphic (2) is off. A code of 0
            // switches every factor on, because 0 is divisible by all of them. The pairwise view
            // is never switched on here.
            if (iRatingsViews % Convert.ToInt32(RatingFactor.EnRatingFactorNumeric, CultureInfo.InvariantCulture) ==
                0) numericView.IsOnView = true;

            if (iRatingsViews % Convert.ToInt32(RatingFactor.EnRatingFactorGraphic, CultureInfo.InvariantCulture) ==
                0) graphicView.IsOnView = true;

            if (iRatingsViews % Convert.ToInt32(RatingFactor.EnRatingFactorVerbal, CultureInfo.InvariantCulture) ==
                0) verbalView.IsOnView = true;

            if (iRatingsViews % Convert.ToInt32(RatingFactor.EnRatingFactorDescSentance, CultureInfo.InvariantCulture) ==
                0) IsDescriptiveSentenceOnView = true;

            // primary view is the first on as the ratings type will have forced all others off
            // unless view was pairwise..
            if (ratingtype == RatingTypes.eSRT_Direct_Rating)
            {
                // For direct rating, the first view that is on wins, in the order numeric,
                // graphic, verbal. Verbal becomes primary even when it is off.
                if (numericView.IsOnView)
                    numericView.IsPrimaryView = true;
                else if (graphicView.IsOnView)
                    graphicView.IsPrimaryView = true;
                else
                    verbalView.IsPrimaryView = true;
            }
            else // must be Pairwise
                pairwiseView.IsPrimaryView = true;

            // Exactly one view is primary at this point, so this loop always sets
            // PrimaryScaleType.
            foreach (var ratingsview in RatingsViews)
                if (ratingsview.IsPrimaryView)
                {
                    PrimaryScaleType = ratingsview.ScaleType;
                    break;
                }
        }

        public bool IsDescriptiveSentenceOnView { get; set; }
        public ScalesType PrimaryScaleType { get; set; }

        /// <summary>
        /// Returns the view flagged as primary, whatever rating type is passed. It returns null
        /// only if no view in the public list carries the flag.
        /// </summary>
        public ClsHBlockRatingView? PrimaryRatingsView(RatingTypes enRatingsType)
        {
            foreach (var ratingsview in RatingsViews)
                if (ratingsview.IsPrimaryView)
                    return ratingsview;

            return null;
        }

        private enum RatingFactor
        {
            EnRatingFactorGraphic = 2,
            EnRatingFactorNumeric = 3,
            EnRatingFactorVerbal = 5,
            EnRatingFactorDescSentance = 7
        }
    }

    internal class ClsHBlockRatingView
    {
        public ClsHBlockRatingView(ScalesType enScaleType, int iScaleIndex)
        {
            ScaleIndex = iScaleIndex;
            ScaleType = enScaleType;
            IsOnView = false;
            IsPrimaryView = false;
        }

        public bool IsOnView { get; set; }

        public bool IsPrimaryView { get; set; }

        public int ScaleIndex { get; set; }

        public ScalesType ScaleType { get; set; }
    }
}
