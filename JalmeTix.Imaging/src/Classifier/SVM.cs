/*
 * Runs a support vector classifier from a model exported as JSON. The constructor deserialises
 * SVMModel, maps the kernel name to the enum and fills in missing labels with index strings.
 * PredictDecisionValues evaluates the kernel against every support vector. For two classes it
 * computes one decision value; otherwise it computes one value per class pair and takes a majority
 * vote. PredictProbability passes each pairwise value through a sigmoid with ProbA/ProbB and
 * combines the results in MulticlassProbability. Predict with probabilities picks the most
 * probable class; without them it returns the voting label, so the two paths can disagree.
 */
using System;
using Newtonsoft.Json;

namespace JalmeTix.Imaging.Classifier
{
    public class SVM : ClassifierBase
    {
        /// <summary>
        /// The parameterless constructor leaves this null, and every prediction path dereferences
        /// it, so it must be assigned before predicting.
        /// </summary>
        public SVMModel Model { get; set; }

        public SVM()
        {
        }

        //Libsvm implementation, needs a model exported as JSON
        public SVM(String jsonString)
        {
            Model = JsonConvert.DeserializeObject<SVMModel>(jsonString);

            // Matching is case-sensitive. Any other name, such as "RBF", leaves Kernel at its
            // existing value, which is LINEAR (the enum's first member) if nothing set it.
            switch (Model.KernelName)
            {
                case "rbf":
                    Model.Kernel = SVMModel.KernelType.RBF;
                    break;
                case "linear":
                    Model.Kernel = SVMModel.KernelType.LINEAR;
                    break;
                case "poly":
                    Model.Kernel = SVMModel.KernelType.POLY;
                    break;
                case "sigmoid":
                    Model.Kernel = SVMModel.KernelType.SIGMOID;
                    break;
            }

            // Default labels are index strings, e.g. NClasses 3 gives "0", "1", "2".
            if (Model.Labels == null)
            {
                Model.Labels = new string[Model.NClasses];
                for (int i = 0; i < Model.NClasses; i++)
                {
                    Model.Labels[i] = i.ToString();
                }
            }
        }

        /// <summary>
        /// Predicts the class label and the probabilities for all classes for the input received as argument.
        /// </summary>
        /// <returns>The new class label and probabilities.</returns>
        /// <param name="features">Set of extracted features.</param>
        public override Tuple<string, float[]> Predict(float[] features, bool computeProbabilities = true)
        {
            if (computeProbabilities)
            {
                var probabilities = PredictProbability(features);

                //Get the class prediction
                int bestClass = 0;
                // Argmax over the probabilities. Ties keep the lower index because of the strict
                // comparison, e.g. {0.4, 0.4, 0.2} picks class 0.
                for (int ii = Model.NClasses, i = 1; i < ii; i++)
                {
                    if (probabilities[i] > probabilities[bestClass])
                        bestClass = i;
                }

                return Tuple.Create(Model.Labels[bestClass], probabilities);

            }
            else
            {
                // Only the voting label is used; the decision values are dropped and the
                // probability slot is null.
                return Tuple.Create<string, float[]>(PredictDecisionValues(features).Item1, null);

            }
        }


        public override String Predict(float[] features)
        {
            return PredictDecisionValues(features).Item1;
        }

        /// <summary>
        /// Returns the predicted label with the raw decision values. For two classes there is a
        /// single value. Otherwise there is one value per pair, in the order (0,1), (0,2), …,
        /// (1,2), which PredictProbability relies on.
        /// </summary>
        private Tuple<string, float[]> PredictDecisionValues(float[] features)
        {
            //Compute the dot product with support vectors (X) and input test instance
            float[] dotProduct = new float[Model.Vectors.Length];
            // Reused as the accumulator by every kernel loop and by the decision sums below.
            float sum;

            // Each loop runs over the support vector's length and indexes features with it, so
            // features must be at least that long; any extra trailing features are ignored.
            switch (Model.Kernel)
            {
                case SVMModel.KernelType.LINEAR:
                    //Linear kernel
                    //(u'*v)
                    for (int i = 0, ei = Model.Vectors.Length; i < ei; i++)
                    {
                        sum = 0.0f;
                        for (int j = 0, ej = Model.Vectors[i].Length; j < ej; j++)
                        {
                            sum += Model.Vectors[i][j] * features[j];
                        }
                        dotProduct[i] = sum;
                    }
                    break;
                case SVMModel.KernelType.POLY:
                    //Polynomial kernel
                    //(gamma*(u'*v) + coef0)^degree
                    for (int i = 0, ei = Model.Vectors.Length; i < ei; i++)
                    {
                        sum = 0.0f;
                        for (int j = 0, ej = Model.Vectors[i].Length; j < ej; j++)
                        {
                            sum += Model.Vectors[i][j] * features[j];
                        }
                        // Example: gamma 0.5, dot product 4, coef0 1, degree 2 gives (0.5·4 + 1)^2
                        // = 9.
                        dotProduct[i] = (float)Math.Pow(Model.Gamma * sum + Model.Coef0, Model.Degree);
                    }
                    break;
                case SVMModel.KernelType.RBF:
                    //Radial basis Function kernel
                    //exp(-gamma*|u-v|^2)
                    for (int i = 0, ei = Model.Vectors.Length; i < ei; i++)
                    {
                        sum = 0.0f;
                        for (int j = 0, ej = Model.Vectors[i].Length; j < ej; j++)
                        {
                            // Example: a difference of (1, 2) gives a squared distance of 5, and
                            // with gamma 0.1 the kernel is exp(−0.5) ≈ 0.607.
                            sum += (float)Math.Pow(Model.Vectors[i][j] - features[j], 2);
                        }
                        dotProduct[i] = (float)Math.Exp(-Model.Gamma * sum);
                    }
                    break;
                case SVMModel.KernelType.SIGMOID:
                    //Sigmoid Kernel
                    //tanh(gamma*u'*v + coef0)
                    for (int i = 0, ei = Model.Vectors.Length; i < ei; i++)
                    {
                        sum = 0.0f;
                        for (int j = 0, ej = Model.Vectors[i].Length; j < ej; j++)
                        {
                            sum += Model.Vectors[i][j] * features[j];
                        }
                        dotProduct[i] = (float)Math.Tanh(Model.Gamma * sum + Model.Coef0);
                    }
                    break;
            }

            //Weights start position of each class
            int[] start = new int[Model.NRows];
            // Support vectors are stored grouped by class. Weights holds each group's size, and
            // these prefix sums turn the sizes into index ranges, e.g. Weights {3,2,4} gives start
            // {0,3,5} and end {3,5,9}.
            start[0] = 0;
            for (int i = 1, ei = Model.NRows; i < ei; i++)
            {
                start[i] = start[i - 1] + Model.Weights[i - 1];
            }

            //Weights end position of each class
            int[] end = new int[Model.NRows];
            for (int i = 0, ei = Model.NRows; i < ei; i++)
            {
                end[i] = Model.Weights[i] + start[i];
            }

            //Is a binary classifier
            if (Model.NClasses == 2)
            {
                // The kernel values are negated, so the sum below is the intercept minus the
                // coefficient-weighted kernel sum. This path returns early with a one-element
                // decision array.
                for (int i = 0, ei = dotProduct.Length; i < ei; i++)
                {
                    dotProduct[i] *= -1;
                }

                sum = 0.0f;
                for (int k = start[1]; k < end[1]; k++)
                    sum += dotProduct[k] * Model.Coefficients[0][k];

                for (int k = start[0]; k < end[0]; k++)
                    sum += dotProduct[k] * Model.Coefficients[0][k];

                sum += Model.Intercepts[0];

                var dec = new float[1];
                dec[0] = sum;

                // A positive value selects Labels[0]; zero or a negative value selects Labels[1].
                if (sum > 0)
                    return Tuple.Create(Model.Labels[0], dec);
                else
                    return Tuple.Create(Model.Labels[1], dec);
            }


            //One vs One
            float[] votedSum = new float[Model.Intercepts.Length];
            int p = 0;

            // For pair (j, i) with j < i, class i's vectors use coefficient row j and class j's
            // vectors use row i−1. Each vector's row index therefore names its opponent class,
            // skipping its own class.
            for (int j = 0, n = Model.NRows; j < n; j++)
            {
                for (int i = j + 1, ni = Model.NRows; i < ni; i++)
                {
                    sum = 0;
                    for (int k = start[i]; k < end[i]; k++)
                    {
                        sum += Model.Coefficients[j][k] * dotProduct[k];
                    }
                    for (int k = start[j]; k < end[j]; k++)
                    {
                        sum += Model.Coefficients[i - 1][k] * dotProduct[k];
                    }
                    // p walks the pairs in the same order as the loops, so Intercepts needs
                    // NRows·(NRows−1)/2 entries, e.g. 3 for three classes.
                    votedSum[p] = sum + Model.Intercepts[p];
                    p = p + 1;
                }
            }

            //Voting (majority wins)
            int[] vote = new int[Model.Intercepts.Length];
            int v = 0;

            for (int j = 0, n = Model.NRows; j < n; j++)
            {
                for (int i = j + 1, ni = Model.NRows; i < ni; i++)
                {
                    // A positive decision votes for the lower-indexed class j; zero or a negative
                    // decision votes for i.
                    vote[v] = votedSum[v] > 0 ? j : i;
                    v++;
                }
            }

            //Count the votes of each class
            int[] votingCount = new int[Model.NClasses];

            for (int i = 0, ei = vote.Length; i < ei; i++)
            {
                // Vote entries range up to NRows−1, so NRows must not exceed NClasses or this
                // index overflows the array.
                votingCount[vote[i]]++;
            }

            // Starting from −1 means some class is always chosen. The strict comparison gives ties
            // to the lowest index, e.g. three classes with one vote each yield class 0.
            int max = -1;
            int maxIdx = -1;
            for (int i = 0, ei = votingCount.Length; i < ei; i++)
            {
                if (votingCount[i] > max)
                {
                    max = votingCount[i];
                    maxIdx = i;
                }
            }

            //Return label and decision function output for each OvO classifier
            return Tuple.Create(Model.Labels[maxIdx], votedSum);
        }

        /// <summary>
        /// Computes 1/(1 + exp(decisionValue·a + b)). Both branches give the same value, but each
        /// keeps the exponent non-positive so Math.Exp cannot overflow. Example: fApB = 0 gives
        /// 0.5.
        /// </summary>
        private float SigmoidPredict(float decisionValue, float a, float b)
        {
            float fApB = (float)decisionValue * a + b;

            if (fApB >= 0)
                return (float)(Math.Exp(-fApB) / (1.0f + Math.Exp(-fApB)));
            else
                return (float)(1.0f / (1.0f + Math.Exp(fApB)));
        }



        /// <summary>
        /// Combines the pairwise estimates r[i,j] (class i over class j) into one probability
        /// vector that sums to 1. It iteratively minimises pᵀQp, where Q is built from r.
        /// </summary>
        private float[] MulticlassProbability(int k, float[,] r)
        {
            float[] p = new float[k];

            //Binary classification
            if (k == 2)
            {
                // PredictProbability fills r[1,0] as 1 − r[0,1], so these two values already sum
                // to 1.
                p[0] = r[0, 1];
                p[1] = r[1, 0];
                return p;
            }

            int iter = 0;
            // At least 100 iterations are allowed. The tolerance shrinks with class count, e.g. k
            // = 4 gives eps = 0.00125.
            int max_iter = Math.Max(100, k);
            float[,] Q = new float[k, k];
            float[] Qp = new float[k];

            float pQp;
            float eps = 0.005f / k;

            // Rows must be built in increasing t: the lower-triangle copy reads Q[j,t] from the
            // earlier row j. Diagonal entries sum r[j,t]² over every j ≠ t.
            for (int t = 0; t < k; t++)
            {
                // The iteration starts from uniform probabilities, e.g. 1/3 each for three
                // classes.
                p[t] = 1.0f / k;
                Q[t, t] = 0;

                for (int j = 0; j < t; j++)
                {
                    Q[t, t] += r[j, t] * r[j, t];
                    Q[t, j] = Q[j, t];
                }

                for (int j = t + 1; j < k; j++)
                {
                    Q[t, t] += r[j, t] * r[j, t];
                    Q[t, j] = -r[j, t] * r[t, j];
                }
            }

            // If max_iter passes without convergence, the last p is returned with no indication.
            for (iter = 0; iter < max_iter; iter++)
            {
                // stopping condition, recalculate QP,pQP for numerical accuracy
                pQp = 0;

                for (int t = 0; t < k; t++)
                {
                    Qp[t] = 0;

                    for (int j = 0; j < k; j++)
                        Qp[t] += Q[t, j] * p[j];

                    pQp += p[t] * Qp[t];
                }

                float max_error = 0;
                for (int t = 0; t < k; t++)
                {
                    float error = Math.Abs(Qp[t] - pQp);

                    if (error > max_error)
                        max_error = error;
                }

                // Converged when every Qp[t] lies within eps of pQp.
                if (max_error < eps)
                    break;

                for (int t = 0; t < k; t++)
                {
                    // Q[t,t] is a sum of squared clamped pairwise values, each at least 1e-7, so
                    // this division has a positive denominator when k ≥ 2.
                    float diff = (-Qp[t] + pQp) / Q[t, t];
                    p[t] += diff;

                    // After p[t] changes, every entry is divided by 1 + diff so p keeps summing to
                    // 1. Qp and pQp are rescaled incrementally rather than recomputed.
                    pQp = (pQp + diff * (diff * Q[t, t] + 2 * Qp[t])) / (1 + diff) / (1 + diff);

                    for (int j = 0; j < k; j++)
                    {
                        Qp[j] = (Qp[j] + diff * Q[t, j]) / (1 + diff);
                        p[j] /= (1 + diff);
                    }
                }
            }

            return p;
        }

        /// <summary>
        /// Decision values are read in the pair order produced by PredictDecisionValues, so ProbA
        /// and ProbB need one entry per pair. For two classes the single binary value is used.
        /// </summary>
        public override float[] PredictProbability(float[] feat)
        {
            int k = Model.NClasses;

            float[] decValues = PredictDecisionValues(feat).Item2;

            float min_prob = 1e-7f;
            float[,] pairWise = new float[k, k];

            int idx = 0;
            for (int i = 0; i < k; i++)
            {
                for (int j = i + 1; j < k; j++)
                {
                    // The clamp keeps every pairwise value strictly inside (0, 1), which keeps Q's
                    // diagonal positive in MulticlassProbability.
                    pairWise[i, j] = Math.Min(Math.Max(SigmoidPredict(decValues[idx], Model.ProbA[idx], Model.ProbB[idx]), min_prob), 1 - min_prob);
                    pairWise[j, i] = 1 - pairWise[i, j];
                    idx++;
                }
            }

            //Compute probabilities based on pairWise estimates.
            return MulticlassProbability(k, pairWise);
        }
    }
}
