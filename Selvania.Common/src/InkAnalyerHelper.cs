/*
 * Recognizes handwritten characters by merging all input strokes into one stroke and running a
 * single shared InkAnalyzer on it. The single-character alternates are returned as candidates. The
 * analyzer and its hint are created once in the static constructor and reused by every call.
 * Analyse adds the merged stroke, analyzes it, and removes it in finally so that no ink carries
 * over to the next call. Calls are not synchronized, so concurrent callers share that analyzer
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvania.Model;
using System.Windows.Ink;

namespace Selvania.Common
{
    /// <summary>
    /// 手写体识别辅助类
    /// </summary>
    public static class InkAnalyerHelper
    {
        static InkAnalyzer theInkAnalyer = null;
        static AnalysisHintNode hint = null;
        static InkAnalyerHelper()
        {
            theInkAnalyer = new InkAnalyzer();
            hint = theInkAnalyer.CreateAnalysisHint();
            // A one-row, one-column guide with word mode tells the recognizer to expect a single
            // item in the writing area.
            hint.Guide.Columns = 1;
            hint.Guide.Rows = 1;
            hint.WordMode = true;
            hint.TopInkBreaksOnly = true;
        }
        /// <summary>
        /// 识别手写输入到的内容
        /// </summary>
        /// <param name="strokes"></param>
        /// <returns>识别到的汉字候选列表</returns>
        public static ResultInfo<List<string>> Analyse(StrokeCollection strokes)
        {
            ResultInfo<List<string>> result = new ResultInfo<List<string>>();
            // The stroke is built before the try, so an exception while merging points is neither
            // logged nor turned into a result.
            Stroke combinedStroke = GetCombinedStore(strokes);
            try
            {
                // An infinite location makes the hint apply to ink anywhere.
                hint.Location.MakeInfinite();
                theInkAnalyer.AddStroke(combinedStroke);
                // Language id 2052 and the writing type are set on the stroke before Analyze, so
                // the analyzer treats it as text in that language instead of classifying it
                // itself.
                theInkAnalyer.SetStrokeLanguageId(combinedStroke, 2052);
                theInkAnalyer.SetStrokeType(combinedStroke, StrokeType.Writing);

                AnalysisStatus status = theInkAnalyer.Analyze();

                if (!status.Successful)
                {
                    result.Msg = "手写识别失败";
                    return result;
                }

                List<string> candidates = new List<string>();
                for (int i = 0; i < theInkAnalyer.GetAlternates().Count; i++)
                {
                    string candidate = theInkAnalyer.GetAlternates()[i].RecognizedString;
                    // Only one-character alternates are kept, so a successful analysis can still
                    // return an empty list.
                    if (candidate.Length == 1)
                    {
                        candidates.Add(candidate);
                    }
                }
                result.IsSucc = true;
                result.Data = candidates;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex,true);
                result.Msg = "手写识别出错，可能是电脑配置问题！";
                return result;
            }
            finally
            {
                // Removing the stroke on every path leaves the shared analyzer empty for the next
                // call.
                theInkAnalyer.RemoveStroke(combinedStroke);
            }
        }

        private static Stroke GetCombinedStore(StrokeCollection strokes)
        {
            System.Windows.Input.StylusPointCollection styluspoints = new System.Windows.Input.StylusPointCollection();
            foreach (Stroke s in strokes)
            {
                // Points from all strokes are concatenated, so separate pen strokes become one
                // continuous stroke.
                styluspoints.Add(s.StylusPoints);
            }
            // A Stroke cannot be built from an empty point collection, so an empty input gets one
            // default point.
            if (styluspoints.Count < 1) styluspoints.Add(new System.Windows.Input.StylusPoint());
            return new Stroke(styluspoints);
        }
    }
}
