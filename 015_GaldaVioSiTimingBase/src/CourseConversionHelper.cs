/*
 * Builds extra variants of a course that has a single variant, for butterfly and figure-of-eight
 * layouts, by reordering the loops that leave from and return to a repeated control. Both methods
 * scan the only variant's control list for repeated control masters, cut the list into snippets
 * around them, and build every ordering of those snippets with Permutations. Each variant index
 * from 1 up to the product of the ordering counts is decoded into one ordering per group. The
 * controls are then cloned into a new CourseVariant in that order and renumbered.
 * CentralControlMasterPair holds the snippets and orderings for one start/end pair in the
 * figure-of-eight case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static class CourseConversionHelper
    {
        /// <summary>
        /// Renames the existing variant to "1" and adds one cloned variant for every other
        /// combination of loop orderings around controls that are visited three or more times.
        /// </summary>
        public static void AddButterflyVariants(Course course)
        {
            CourseVariant vr = course.OnlyVariant;
            vr.VariantName = "1";
            CourseControl[] controls = vr.Controls;
            // Counts how often each control master occurs in the course, keyed by its ID.
            Dictionary<Guid, int> counterDict = new Dictionary<Guid, int>();
            foreach (CourseControl control in controls)
            {
                if (counterDict.ContainsKey(control.ControlMaster.ID))
                    counterDict[control.ControlMaster.ID]++;
                else
                    counterDict.Add(control.ControlMaster.ID, 1);
            }

            Dictionary<Guid, int> centrumControlMasters = new Dictionary<Guid, int>();
            foreach (Guid controlId in counterDict.Keys)
            {
                // A master visited at least three times closes at least two loops, so it has
                // something to reorder.
                if (counterDict[controlId] >= 3)
                    centrumControlMasters.Add(controlId, counterDict[controlId]);
            }

            //store for each Centrum control the sections (snippets)
            List<CourseControl[][]> snippetCollections = new List<CourseControl[][]>();
            foreach (Guid controlId in centrumControlMasters.Keys)
            {
                List<CourseControl[]> snippets = new List<CourseControl[]>();
                List<CourseControl> act = null;
                // act stays null until the first visit of the centre control, so controls before
                // it are dropped. Each control is added before the check, so every snippet ends
                // with the centre control itself. Controls after the last visit never form a
                // snippet. For example, A C B C D C E with centre C gives [B C] and [D C].
                foreach (CourseControl control in controls)
                {
                    if (act != null)
                        act.Add(control);
                    if (control.ControlMaster.ID == controlId)
                    {
                        if (act != null)
                            snippets.Add(act.ToArray());
                        act = new List<CourseControl>();
                    }
                }
                snippetCollections.Add(snippets.ToArray());
            }

            // The product of the ordering counts of all centre controls; two centres with 2 and 3
            // snippets give 2 * 6 = 12.
            int totalCombinations = 1;
            List<Permutations<CourseControl[]>> permutationCollections = new List<Permutations<CourseControl[]>>();
            foreach (CourseControl[][] snippets in snippetCollections)
            {
                permutationCollections.Add(new Permutations<CourseControl[]>(snippets));
                totalCombinations *= permutationCollections[permutationCollections.Count - 1].getPermutations().Length;
            }

            // Index 0 is not built here. The existing variant keeps the name "1", and each new one
            // is named variantIndex + 1.
            for (int variantIndex = 1; variantIndex < totalCombinations; variantIndex++)
            {
                CourseVariant va = new CourseVariant(course, false);
                va.VariantName = (variantIndex + 1).ToString();
                int permutationIndex = 0;
                for (int controlIndex = 0; controlIndex < controls.Length; controlIndex++)
                {
                    // Every control visited in the original list is cloned, including the first
                    // visit of a centre control, which the reordered snippets then follow.
                    CourseControl.Clone(va, controls[controlIndex]);
                    if (centrumControlMasters.ContainsKey(controls[controlIndex].ControlMaster.ID))
                    {
                        Guid controlId = controls[controlIndex].ControlMaster.ID;
                        int interPerms = 1;
                        // Decodes variantIndex as a mixed-radix number in which later centres vary
                        // fastest. With factorials 2 and 6 and variantIndex 7, the first centre
                        // takes (7 / 6) % 2 = 1 and the second takes (7 / 1) % 6 = 1.
                        for (int permVari = permutationIndex + 1; permVari < snippetCollections.Count; permVari++)
                            interPerms *= CommonFunctions.Factorial(snippetCollections[permVari].Length);
                        int permutationForControl = (variantIndex / interPerms) % permutationCollections[permutationIndex].getPermutations().Length;
                        CourseControl[][] snippets = permutationCollections[permutationIndex].getPermutations()[permutationForControl];
                        
                        // Snippet controls are numbered one after another, continuing from the
                        // first visit's number. The published number advances only when it is
                        // already set.
                        int newNumber = controls[controlIndex].Number;
                        int? newPublishedNumber = controls[controlIndex].PublishedNumber;
                        foreach (CourseControl[] snippet in snippets)
                        {
                            foreach (CourseControl control in snippet)
                            {
                                newNumber++;
                                if (newPublishedNumber != null)
                                    newPublishedNumber++;
                                CourseControl newControl = CourseControl.Clone(va, control);
                                newControl.Number = newNumber;
                                newControl.PublishedNumber = newPublishedNumber;
                            }
                        }
                        
                        //skip all controls of control maser id at the end
                        int dbl = 1;
                        // Moves controlIndex forward to the last visit of this centre control,
                        // because the cloned snippets already contain every visit. The outer loop
                        // then resumes after it.
                        while (dbl < centrumControlMasters[controlId])
                        {
                            controlIndex++;
                            if (controls[controlIndex].ControlMaster.ID == controlId)
                                dbl++;
                        }
                        // The n-th centre control met in course order uses the n-th entry of
                        // permutationCollections.
                        permutationIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Renames the existing variant to "1" and adds variants that reorder the sections found
        /// between pairs of repeated control masters.
        /// </summary>
        public static void AddFigureOf8Variants(Course course)
        {
            CourseVariant vr = course.OnlyVariant;
            vr.VariantName = "1";
            CourseControl[] controls = vr.Controls;


            List<CentralControlMasterPair> centrumPairs = new List<CentralControlMasterPair>();

            //find all Central control master pairs
            for (int indexLeft = 0; indexLeft < controls.Length; indexLeft++)
            {
                // indexLeft1 is a later repeat of the master at indexLeft, which becomes the
                // pair's start.
                for (int indexLeft1 = (indexLeft + 1); indexLeft1 < controls.Length; indexLeft1++)
                {
                    if (controls[indexLeft1].ControlMaster == controls[indexLeft].ControlMaster)
                    {
                        //found left
                        bool found = false;
                        for (int indexRight = indexLeft + 1; indexRight < controls.Length; indexRight++)
                        {
                            // Searches for a second master, at indexRight, that repeats after both
                            // indexRight and indexLeft1. The first one found becomes the pair's
                            // end.
                            for (int indexRight1 = Math.Max(indexLeft1, indexRight) + 1; indexRight1 < controls.Length; indexRight1++)
                            {
                                if (controls[indexRight1].ControlMaster == controls[indexRight].ControlMaster)
                                {
                                    CentralControlMasterPair pair = new CentralControlMasterPair(controls[indexLeft].ControlMaster, controls[indexRight].ControlMaster);
                                    // Contains relies on the overridden Equals, so a start/end
                                    // pair found again from another index is stored once.
                                    if (!centrumPairs.Contains(pair))
                                        centrumPairs.Add(pair);
                                    found = true;
                                    break;
                                }
                            }
                            if (found)
                                break;
                        }
                    }
                }
            }

            //if neighbour controls are the same in order, there's no point in randomising them
            foreach (CentralControlMasterPair pair in centrumPairs.ToArray())
            {
                // Collects the controls that lie strictly between a start visit and the next end
                // visit. A new start visit restarts collection, and an end visit without a
                // preceding start is ignored.
                List<CourseControl> snipping = new List<CourseControl>();
                bool rec = false;
                foreach (CourseControl control in controls)
                {
                    if (control.ControlMaster == pair.Start)
                    {
                        snipping.Clear();
                        rec = true;
                    }
                    else if (control.ControlMaster == pair.End)
                    {
                        if (rec)
                        {
                            pair.AddSnippet(snipping.ToArray());
                            rec = false;
                        }
                    }
                    else if (rec)
                    {
                        snipping.Add(control);
                    }
                }
                // Iteration runs over a ToArray copy, so removing a pair here does not disturb the
                // loop.
                if (pair.AllSnippetsTheSame)
                    centrumPairs.Remove(pair);
            }

            //calculate total combinations
            int totalCombinations = 1;
            foreach (CentralControlMasterPair pair in centrumPairs)
            {
                // Permutations stays null until CalculatePermutations runs, so it must be called
                // before the property is read below.
                pair.CalculatePermutations();
                totalCombinations *= pair.Permutations.Length;
            }

            for (int variantIndex = 1; variantIndex < totalCombinations; variantIndex++)
            {
                CourseVariant va = new CourseVariant(course, false);
                va.VariantName = (variantIndex + 1).ToString();
                int[] snippetIndexes = new int[centrumPairs.Count];
                bool snipped = false;
                // newNumber follows the original numbers until the first section is replaced, and
                // after that it counts on from there.
                int newNumber = 0;
                int? newPublishedNumber = null;
                for (int i = 0; i < controls.Length; i++)
                {
                    CourseControl newControl = CourseControl.Clone(va, controls[i]);
                    if (snipped)
                    {
                        newNumber++;
                        //update published numbers only if the control is already published
                        if (newPublishedNumber != null)
                            newPublishedNumber++;
                        // dont change number of additional controls like S F1 F2
                        if (newControl.Number > CourseControl.StartControlNumber && newControl.Number < CourseControl.FinishControlNumber)
                        {
                            newControl.Number = newNumber;
                            newControl.PublishedNumber = newPublishedNumber;
                        }
                    }
                    else
                    {
                        // Before any section is replaced, clones keep their numbers, and those
                        // numbers seed the renumbering.
                        newNumber = controls[i].Number;
                        newPublishedNumber = controls[i].PublishedNumber;
                    }
                    //found new start control of section
                    int section = -1;
                    // Only the first pair whose start matches this control is used.
                    for (int centrumPairIndex = 0; centrumPairIndex < centrumPairs.Count; centrumPairIndex++)
                    {
                        if (centrumPairs[centrumPairIndex].Start == controls[i].ControlMaster)
                        {
                            section = centrumPairIndex;
                            break;
                        }
                    }
                    if (section >= 0)
                    {
                        int interPerms = 1;
                        for (int permVari = section + 1; permVari < centrumPairs.Count; permVari++)
                            interPerms *= CommonFunctions.Factorial(centrumPairs[permVari].Snippets.Length);
                        int permutationForControl = (variantIndex / interPerms) % centrumPairs[section].Permutations.Length;
                        // The k-th visit of a pair's start takes the k-th snippet of the chosen
                        // ordering, so each loop is used once per variant.
                        CourseControl[] snippet = centrumPairs[section].Permutations[permutationForControl][snippetIndexes[section]];

                        foreach (CourseControl control in snippet)
                        {
                            newNumber++;
                            if (newPublishedNumber != null)
                                newPublishedNumber++;
                            CourseControl newSnippetControl = CourseControl.Clone(va, control);
                            newSnippetControl.Number = newNumber;
                            newSnippetControl.PublishedNumber = newPublishedNumber;
                        }

                        // The skip stops just before the pair's end control, which the next
                        // iteration clones normally.
                        snippetIndexes[section]++;
                        snipped = true;

                        //skip all controls till end
                        while ((i < controls.Length - 1) && (controls[i + 1].ControlMaster != centrumPairs[section].End))
                            i++;
                    }
                }
            }
        }

        /// <summary>
        /// Holds one start/end master pair, the snippets found between them, and all orderings of
        /// those snippets.
        /// </summary>
        private class CentralControlMasterPair
        {
            private ControlMaster start;
            private ControlMaster end;
            /// <summary>
            /// Each ordering is an array of snippets, and each snippet is an array of controls.
            /// </summary>
            private CourseControl[][][] permutations;

            public static bool operator ==(CentralControlMasterPair x, CentralControlMasterPair y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                // The casts to object keep these null checks from calling this operator again.
                if (((object)x == null) || ((object)y == null))
                {
                    return false;
                }

                return x.Equals(y);
            }

            public static bool operator !=(CentralControlMasterPair x, CentralControlMasterPair y)
            {
                return !(x == y);
            }

        	private List<CourseControl[]> snippets = new List<CourseControl[]>();
            
            public CentralControlMasterPair(ControlMaster start, ControlMaster end)
            {
                this.start = start;
                this.end = end;
            }

            public ControlMaster Start
            {
                get { return start; }
            }
            public ControlMaster End
            {
                get { return end; }
            }
            public void AddSnippet(CourseControl[] snippet)
            {
                snippets.Add(snippet);
            }
            public CourseControl[][] Snippets
            {
                // Returns a new array on every read, so callers cannot change the stored list.
                get { return snippets.ToArray(); }
            }
            public bool AllSnippetsTheSame
            {
                get
                {
                    // A pair with zero or one snippet has nothing to reorder and counts as all the
                    // same. The method above then removes it.
                    if (snippets.Count < 2)
                        return true;
                    for (int i = 1; i < snippets.Count; i++)
                    {
                        if (snippets[i].Length != snippets[0].Length)
                            return false;
                        for (int x = 0; x < snippets[i].Length; x++)
                        {
                            // Snippets count as the same only when their lengths match and their
                            // controls match one by one with !=.
                            if (snippets[i][x] != snippets[0][x])
                                return false;
                        }
                    }
                    return true;
                }
            }
            public void CalculatePermutations()
            {
                Permutations<CourseControl[]> perms = new Permutations<CourseControl[]>(Snippets);
                permutations = perms.getPermutations();
            }
            public CourseControl[][][] Permutations
            {
                get { return permutations; }
            }

            public override bool Equals(Object obj)
            {
                if (obj is CentralControlMasterPair)
                    return (start == ((CentralControlMasterPair)obj).start && end == ((CentralControlMasterPair)obj).end);
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                // XOR gives (A, B) and (B, A) the same hash, though Equals still tells them apart.
                return this.Start.GetHashCode() ^ this.End.GetHashCode();
            }

            public override string ToString()
            {
                return this.Start.ToString() + " - " + this.End.ToString();
            }


        }
    }
}
