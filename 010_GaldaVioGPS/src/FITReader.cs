/*
 * Decodes a FIT activity stream into RouteData. A Dynastream Decode feeds a MesgBroadcaster, whose
 * record and lap events append to two lists held by a private helper. Once Read returns, those
 * lists become the trackpoint and split-time arrays. The handlers must be attached before Read,
 * because messages are dispatched while the stream is being decoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using Dynastream.Fit;

namespace GaldaVio.GPS
{
	public class FITReader : IRouteDataReader
	{
		public FITReader()
		{ }
		/// <summary>
		/// Each call uses a new FITReaderInternal, so every read starts with empty lists and two
		/// reads on the same reader never mix their tracks.
		/// </summary>
		public RouteData ReadData(Stream stream)
		{
            return new FITReaderInternal().ReadData(stream);
		}
	
		private class FITReaderInternal
		{
			List<GenericTrackpoint> trackpoints = new List<GenericTrackpoint>();
			List<DateTime> splitTimes = new List<DateTime>();
			public FITReaderInternal()
			{
			}
			public void RecordMesgEvent(object sender, MesgEventArgs e)
			{
                RecordMesg recordMsg = (RecordMesg)e.mesg;
                PointDouble lonLat = null;
                // A position is kept only when both coordinates are present and neither equals
                // int.MaxValue. Otherwise the trackpoint is still added, with a null position but
                // with its time and other fields.
                if ((recordMsg.GetPositionLat() != null) && (recordMsg.GetPositionLong() != null) &&
                    (recordMsg.GetPositionLat() != int.MaxValue) && (recordMsg.GetPositionLong() != int.MaxValue))
                {
                    // FIT stores coordinates as semicircles, so each is scaled by 180/2^31 to get
                    // degrees; for example 1073741824 semicircles gives 90.0. Longitude becomes X
                    // and latitude becomes Y.
                    lonLat = new PointDouble(recordMsg.GetPositionLong().Value * (180.0 / Math.Pow(2, 31)), recordMsg.GetPositionLat().Value * (180.0 / Math.Pow(2, 31)));
                }
                trackpoints.Add(new GenericTrackpoint(recordMsg.GetTimestamp().GetDateTime(), lonLat, (recordMsg.GetDistance() != null ? recordMsg.GetDistance().Value : (double?)null), (recordMsg.GetAltitude() != null ? recordMsg.GetAltitude().Value : (double?)null), (recordMsg.GetHeartRate() != null ? recordMsg.GetHeartRate().Value : (int?)null), (recordMsg.GetCadence() != null ? recordMsg.GetCadence().Value : (int?)null), (recordMsg.GetTemperature() != null ? recordMsg.GetTemperature().Value : (int?)null)));
			}
			public void LapMesgEvent(object sender, MesgEventArgs e)
			{
                LapMesg lapMsg = (LapMesg)e.mesg;
                var startTime = lapMsg.GetStartTime().GetDateTime();
                var seconds = lapMsg.GetTotalElapsedTime();
                // A lap's split time is its end: start time plus total elapsed seconds. A lap
                // starting at 10:00:00 with 600.5 s therefore ends at 10:10:00.5.
                var time = startTime + TimeSpan.FromSeconds(seconds.Value);
				
                // Only times strictly later than the last stored one are added. This keeps
                // splitTimes ascending and drops repeated or out-of-order laps.
                if (splitTimes.Count == 0 || time > splitTimes[splitTimes.Count - 1])
                {
                    splitTimes.Add(time);
                }
			}
			
			public RouteData ReadData(Stream stream)
			{
                Decode decoder = new Decode();
                MesgBroadcaster broadcaster = new MesgBroadcaster();
                decoder.MesgEvent += new MesgEventHandler(broadcaster.OnMesg);
                decoder.MesgDefinitionEvent += new MesgDefinitionEventHandler(broadcaster.OnMesgDefinition);

                broadcaster.RecordMesgEvent += new MesgEventHandler(RecordMesgEvent);
                broadcaster.LapMesgEvent += new MesgEventHandler(LapMesgEvent);

                decoder.Read(stream);
                return new RouteData(trackpoints.ToArray(), splitTimes.ToArray());
            }
		}
	}
}
