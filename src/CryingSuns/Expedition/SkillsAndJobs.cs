/*
 * Groups the nine officer skills into three jobs of three and offers random picks of jobs and
 * skills. GetJobFromSkill maps by enum value thresholds, while the static arrays list each job's
 * skills and precomputed six-skill complements. The random helpers take an optional
 * SeededRandomizer and create a new one when given null. It also builds i18n keys and parses
 * skills from strings.
 */
using System;
using System.Collections.Generic;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

namespace CryingSuns.Expedition
{
    public static class SkillsAndJobs
    {
        /// <summary>
        /// For example, Piloting gives "cs.officer.skill.Piloting".
        /// </summary>
        public static string GetI18nNameKey(this OfficerSkill _skill)
        {
            return "cs.officer.skill." + _skill.ToString();
        }

        public static string GetI18nName(this OfficerSkill _skill)
        {
            return i18n.t(_skill.GetI18nNameKey());
        }

        public static OfficerJob GetJobFromSkill(OfficerSkill _skill)
        {
            OfficerJob job;
            // Uses the numeric skill values: below 3 is Soldier, 3 to 5 is Scientist, and anything
            // else is Spy. This agrees with the arrays below only while the enum declares the
            // skills in that grouping.
            if ((int)_skill < 3)
                job = OfficerJob.Soldier;
            else if ((int)_skill < 6)
                job = OfficerJob.Scientist;
            else
                job = OfficerJob.Spy;
            return job;
        }

        private static readonly OfficerSkill[] skillsFromSoldier = { OfficerSkill.Piloting, OfficerSkill.Fight, OfficerSkill.Demolition };
        private static readonly OfficerSkill[] skillsFromScientist = { OfficerSkill.Engineering, OfficerSkill.Hack, OfficerSkill.Erudition };
        private static readonly OfficerSkill[] skillsFromSpy = { OfficerSkill.SharpSenses, OfficerSkill.Discretion, OfficerSkill.Persuasion };

        /// <summary>
        /// Static initializers run in textual order, so these must stay below the three per-job
        /// arrays that BuildSkillsFromOtherJobs copies from.
        /// </summary>
        private static readonly OfficerSkill[] allSkillsExceptFromSpy = BuildSkillsFromOtherJobs(OfficerJob.Spy);
        private static readonly OfficerSkill[] allSkillsExceptFromScientist = BuildSkillsFromOtherJobs(OfficerJob.Scientist);
        private static readonly OfficerSkill[] allSkillsExceptFromSoldier = BuildSkillsFromOtherJobs(OfficerJob.Soldier);
        /// <summary>
        /// Enum.GetValues returns an array typed as OfficerSkill[], in ascending numeric order.
        /// </summary>
        public static readonly OfficerSkill[] allSkills = Enum.GetValues(typeof(OfficerSkill)) as OfficerSkill[];

        /// <summary>
        /// Adds every job except _filteredJob, in enum order, after emptying the list.
        /// </summary>
        public static void FillWithOtherJobs(List<OfficerJob> _jobListToFill, OfficerJob _filteredJob)
        {
            _jobListToFill.Clear();
            foreach (OfficerJob job in Enum.GetValues(typeof(OfficerJob)))
            {
                if (job != _filteredJob)
                    _jobListToFill.Add(job);
            }
        }

        public static OfficerJob GetRandomJob(SeededRandomizer _randomizer = null)
        {
            SeededRandomizer randomizer = _randomizer ?? new SeededRandomizer();
            Array values = Enum.GetValues(typeof(OfficerJob));
            // Picks a uniform index into the job values.
            OfficerJob randomJob = (OfficerJob)values.GetValue(randomizer.Range(0, values.Length));
            return randomJob;
        }

        /// <summary>
        /// Returns the two skills left after removing one random skill from the job's three.
        /// </summary>
        public static List<OfficerSkill> PickRandomSkillsForJob(OfficerJob _officerJob, SeededRandomizer _randomizer = null)
        {
            SeededRandomizer randomizer = _randomizer ?? new SeededRandomizer();
            List<OfficerSkill> skills = new List<OfficerSkill>();
            FillWithTwoRandomDifferentSkillsFromJob(skills, _officerJob, randomizer);
            return skills;
        }

        public static OfficerSkill GetRandomSkillFromJob(OfficerJob _officerJob, SeededRandomizer _randomizer = null)
        {
            SeededRandomizer randomizer = _randomizer ?? new SeededRandomizer();
            Array values = GetSkillsFromJob(_officerJob);
            OfficerSkill skill = (OfficerSkill)values.GetValue(randomizer.Range(0, values.Length));
            return skill;
        }

        public static OfficerSkill GetRandomSkill(SeededRandomizer _randomizer = null)
        {
            // The same randomizer goes to both draws; when it is null, each call creates its own.
            return GetRandomSkillFromJob(GetRandomJob(_randomizer), _randomizer);
        }

        public static OfficerSkill GetOtherRandomSkill(SeededRandomizer _randomizer = null, IEnumerable<OfficerSkill> _skillsToExclude = null)
        {
            SeededRandomizer randomizer = _randomizer ?? new SeededRandomizer();
            // The exclusion list is enumerated again for every candidate checked, so a lazily
            // evaluated sequence is re-run each time.
            bool success = allSkills.ETryPickOneWithCondition(randomizer, out OfficerSkill otherSkill, skillToCheck =>
            {
                if (_skillsToExclude != null)
                {
                    foreach (OfficerSkill excludedSkill in _skillsToExclude)
                    {
                        if (skillToCheck == excludedSkill)
                            return false;
                    }
                }

                return true;
            });
            Assert.IsTrue(success, "Unable to find a skill, too many excluded skills");
            return otherSkill;
        }

        /// <summary>
        /// The cast makes the call bind to the IEnumerable overload; passing the array as is would
        /// bind back to this params overload and recurse.
        /// </summary>
        public static OfficerSkill GetOtherRandomSkill(SeededRandomizer _randomizer = null, params OfficerSkill[] _skillsToExclude)
        {
            Assert.IsTrue(_skillsToExclude.Length < allSkills.Length, "Too many excluded skills");
            return GetOtherRandomSkill(_randomizer, (IEnumerable<OfficerSkill>)_skillsToExclude);
        }

        /// <summary>
        /// Keeps the order of _allSkills and drops any entry that is not one of the job's three
        /// skills. Duplicates of job skills are kept. The temporary list is borrowed from PoolList
        /// and returned at the end.
        /// </summary>
        public static void FillWithSkillsFromJob(List<OfficerSkill> _skillsListToFill, List<OfficerSkill> _allSkills, OfficerJob _job)
        {
            List<OfficerSkill> skillsFromJob = PoolList<OfficerSkill>.Reserve();
            skillsFromJob.AddRange(GetSkillsFromJob(_job));

            _skillsListToFill.Clear();
            _skillsListToFill.AddRange(_allSkills);

            for (int i = _skillsListToFill.Count - 1; i >= 0; i--)
            {
                if (!skillsFromJob.Contains(_skillsListToFill[i]))
                    _skillsListToFill.Remove(_skillsListToFill[i]);
            }

            PoolList<OfficerSkill>.Free(skillsFromJob);
        }

        public static void FillWithTwoRandomDifferentSkillsFromJob(List<OfficerSkill> _skillsListToFill, OfficerJob _officerJob, SeededRandomizer _randomizer)
        {
            _skillsListToFill.Clear();
            _skillsListToFill.AddRange(GetSkillsFromJob(_officerJob));
            // Removes one of the three, so exactly two distinct skills remain.
            _skillsListToFill.Remove(GetRandomSkillFromJob(_officerJob, _randomizer));
        }

        public static OfficerSkill GetRandomSkillFromOtherJobs(OfficerJob _officerJob, SeededRandomizer _randomizer)
        {
            SeededRandomizer randomizer = _randomizer ?? new SeededRandomizer();
            Array values = GetSkillsFromOtherJobs(_officerJob);
            // Picks from the six skills that belong to the other two jobs.
            OfficerSkill skill = (OfficerSkill)values.GetValue(randomizer.Range(0, values.Length));
            return skill;
        }

        /// <summary>
        /// Returns the shared static arrays themselves; writing to a result changes the mapping for
        /// every later caller.
        /// </summary>
        public static OfficerSkill[] GetSkillsFromJob(OfficerJob _job)
        {
            switch (_job)
            {
                case OfficerJob.Soldier:
                    return skillsFromSoldier;
                case OfficerJob.Scientist:
                    return skillsFromScientist;
                case OfficerJob.Spy:
                    return skillsFromSpy;
                default:
                    throw new Exception("The given job is not defined yet : " + _job);
            }
        }

        /// <summary>
        /// Matches against enum names, ignoring case, so "piloting" gives Piloting. It returns null
        /// when nothing matches.
        /// </summary>
        public static OfficerSkill? GetSkillFromString(string _skillString)
        {
            foreach (OfficerSkill skill in Enum.GetValues(typeof(OfficerSkill)))
            {
                if (string.Equals(skill.ToString(), _skillString, StringComparison.OrdinalIgnoreCase))
                {
                    return skill;
                }
            }
            
            return null;
        }

        public static OfficerSkill[] GetSkillsFromOtherJobs(OfficerJob _job)
        {
            switch (_job)
            {
                case OfficerJob.Spy:
                    return allSkillsExceptFromSpy;
                case OfficerJob.Scientist:
                    return allSkillsExceptFromScientist;
                case OfficerJob.Soldier:
                    return allSkillsExceptFromSoldier;
                default:
                    throw new Exception("This job is not defined so far :" + _job);
            }
        }

        /// <summary>
        /// Concatenates the other two jobs' arrays. For example, Scientist gives Piloting, Fight,
        /// Demolition, SharpSenses, Discretion and Persuasion.
        /// </summary>
        private static OfficerSkill[] BuildSkillsFromOtherJobs(OfficerJob _job)
        {
            OfficerSkill[] skills = new OfficerSkill[6];
            switch (_job)
            {
                case OfficerJob.Scientist:
                    skillsFromSoldier.CopyTo(skills, 0);
                    skillsFromSpy.CopyTo(skills, skillsFromSoldier.Length);
                    break;
                case OfficerJob.Soldier:
                    skillsFromSpy.CopyTo(skills, 0);
                    skillsFromScientist.CopyTo(skills, skillsFromSpy.Length);
                    break;
                case OfficerJob.Spy:
                    skillsFromScientist.CopyTo(skills, 0);
                    skillsFromSoldier.CopyTo(skills, skillsFromScientist.Length);
                    break;
                default:
                    throw new Exception("The given job is not defined yet : " + _job);
            }

            return skills;
        }



        /// <summary>
        /// Lists the skill names in enum order.
        /// </summary>
        public static List<string> GetOfficerSkillTextValues()
        {
            List<string> list = new List<string>();
            foreach (OfficerSkill skill in Enum.GetValues(typeof(OfficerSkill)))
            {
                list.Add(skill.ToString());
            }
            return list;
        }

        //Extension methods
        public static OfficerJob GetJob(this OfficerSkill _skill)
        {
            return GetJobFromSkill(_skill);
        }

    }
}
