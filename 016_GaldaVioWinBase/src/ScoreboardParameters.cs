/*
 * Per-use options passed to ScoreboardControl.OpenControl: which features apply, their defaults,
 * and an optional custom logo. ImageColumns are column numbers within one repeat and are mapped
 * into every repeat.
 */
using System;
using System.Drawing;

namespace GaldaVio.WinBase
{
    public class ScoreboardParameters
    {
        public System.Drawing.Image CustomLogo;
        public Boolean DefaultShowLogo = true;
        public Boolean AllowMultiPanel = true;
        public Boolean AllowRepeatsOfColumns = true;
        public Boolean PodiumApplies = true;
        public Int32 DefaultPodiumPlaces = 3;
        public Boolean TopNApplies = true;
        public Int32? DefaultTopN = null;
        public Int32[] ImageColumns = new Int32[0];
        public Int32 DefaultScrollSpeed = 5;
    }
}
