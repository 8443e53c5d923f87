using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using MvvmCross;
using DalvoVio.Core;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;

namespace DalvoVio.Interpreter
{
    [Preserve(AllMembers = true)]
    public class InterpreterAgent : IInterpreterAgent
    {
        private readonly ILogger<InterpreterAgent> _log;
        private InterpreterConfiguration _config;
        private int _numStrips;

        public InterpreterAgent(ILogger<InterpreterAgent> logger)
        {
            _log = logger;
        }

        /// <inheritdoc />
        public string InterpreterAgentName => "standard";

        /// <summary>
        /// This is our remodeled Interpret method. In here, instead of doing stuff like calculate results from magic numbers, we will do it all from readerModel's
        /// interpreterConfiguration object
        /// </summary>
        /// <param name="readerModel"></param>
        /// <param name="analysis"></param>
        public void InterpretResult(ReaderModel readerModel, AnalysisModel analysis)
        {
            //Get the interpreter configuration
            _config = readerModel.InterpreterConfiguration;
            var interpretResult = readerModel.ReaderResult;

            // Interpretations are rebuilt on every call, so results from an earlier run do not
            // carry over.
            interpretResult.Interpretations = new List<Interpretation>();

            //Loop through each strip
            _numStrips = readerModel.PointModel.StripInfoCollection.Count;
            // Strip count comes from the point model, and both the configuration and the analysis
            // must hold at least that many strips.
            for (var i = 0; i < _numStrips; i++)
            {
                // The control check runs only when an invalid classification is configured; a
                // strip with a weak control line then gets one invalid entry and none of its test
                // lines are classified.
                if (_config.Strips[i].InvalidClassification != null && analysis.TestStrips[i].CLine.CScore < _config.Strips[i].InvalidThreshold)
                {
                    //Positive control line does not exist, therefore create an "invalid" interpretation and break the loop for
                    //this strip only. Other strips will be unaffected
                    var invalid = new Interpretation
                    {
                        Colour = _config.Strips[i].InvalidColour,
                        Classification = _config.Strips[i].InvalidClassification,
                        Name = _config.InterpretationNames[i]
                    };
                    interpretResult.Interpretations.Add(invalid);
                    continue;
                }

                var value = 0.0;
                // The line count comes from the analysis, so the configuration must have at least
                // as many lines for each strip.
                for (var k = 0; k < analysis.TestStrips[i].Lines.Count; k++)
                {
                    switch (_config.Strips[i].Lines[k].ClassificationMode)
                    {
                        case "TCRatio":
                            value = analysis.TestStrips[i].Lines[k].TCRatio;
                            break;
                        case "TScore":
                            value = analysis.TestStrips[i].Lines[k].Score;
                            break;
                        default:
                            _log.LogInformation("Interpreter Agent - Classification mode not recognized, defaulting to TCRatio");
                            value = analysis.TestStrips[i].Lines[k].TCRatio;
                            break;
                    }

                    BinValue(value, i, k, interpretResult);
                }
            }

            // UTC timestamp set after all strips are interpreted.
            interpretResult.Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Creates an interpretation appropriately given a value, indices identifying which line in which strip in the configuration
        /// the attempt to classify the value is occurring on, and the reference to the readerResult we're adding the interpretation to.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="nStrip"></param>
        /// <param name="nLine"></param>
        /// <param name="readerResult"></param>
        private void BinValue(double value, int nStrip, int nLine, IReaderResult readerResult)
        {
            //This deals with the NumLines^2 issues. It may be slightly more elegant to do
            //it all somehow within the configuration abstraction,  and at some point we might
            //do but this is plenty fast enough for now.
            var nThresholds = _config.Strips[nStrip].Lines[nLine].Thresholds.Length;
            // Two extra slots bracket the configured thresholds with infinities, so every finite
            // value falls in exactly one bin. Thresholds {0.2, 0.5} become {-inf, 0.2, 0.5, +inf},
            // and a value of 0.3 lands in bin 1.
            var thresholdsPlusOne = new double[nThresholds + 2];
            thresholdsPlusOne[0] = double.NegativeInfinity;
            thresholdsPlusOne[^1] = double.PositiveInfinity;
            Array.Copy(_config.Strips[nStrip].Lines[nLine].Thresholds, 0, thresholdsPlusOne, 1, nThresholds);
            for (var i = 0; i < thresholdsPlusOne.Length - 1; i++)
            {
                // Bins include the lower bound and exclude the upper one, so a value equal to a
                // threshold goes to the higher bin. A NaN matches no bin and adds no
                // interpretation.
                if (value >= thresholdsPlusOne[i] && value < thresholdsPlusOne[i + 1])
                {
                    //we have our bin. Now create an Interpretation object from it.
                    var oc = _config.Strips[nStrip].Classifications[i];

                    var interpretation = new Interpretation
                    {
                        Classification = oc.Name,
                        Name = _config.InterpretationNames[nStrip],
                        Colour = oc.Color
                    };
                    _log.LogTrace("Interpreter Agent - Interpretation object created");

                    //Add it to the readerResult
                    readerResult.Interpretations.Add(interpretation);
                    _log.LogTrace("Interpreter Agent - Interpretation object added");

                    break;
                }
            }
        }
    }
}
