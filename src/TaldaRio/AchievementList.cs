/*
 * Turns a SmartFox achievements payload into counts and a two-level sorted grouping. The
 * constructor reads a flat name/translation array under "ctrans" and the achievement array under
 * "a", and counts total and achieved entries. ParseCategories then groups achievements by
 * category, and ParseSubcategories splits each group by subcategory. Both levels are
 * SortedDictionary instances. Their comparers order by a numeric order and then by ordinal name,
 * and their keys compare equal by name alone.
 */
using TaldaRio.Extensions;
using TaldaRio.UI.Achievements;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;

namespace TaldaRio
{
    public class AchievementList
    {
        public class Category
        {
            public readonly int Order;
            public readonly string Name;
            public readonly string LocalizedName;

            public Category(string name, int order, string localizedName)
            {
                Name = name;
                Order = order;
                LocalizedName = localizedName;
            }

            /// <summary>
            /// Category identity is its Name only: Equals, GetHashCode and the comparer ignore
            /// Order and LocalizedName.
            /// </summary>
            public override bool Equals(object obj)
            {
                return (obj != null && obj.GetType() == typeof(Category) && ((Category)obj).Name == Name);
            }

            public override int GetHashCode()
            {
                return Name.GetHashCode();
            }

            public override string ToString()
            {
                return LocalizedName + "(" + Name + ")";
            }

            /// <summary>
            /// Comparator implementation
            /// </summary>
            public class CategoryComparer : IComparer<Category>
            {

                public CategoryComparer()
                {
                }


                /// <summary>
                /// Same name returns 0 before orders are looked at, so ContainsKey can find an
                /// existing category by name. Otherwise the lower Order sorts first: orders 2 and 5
                /// give -3, so x comes first. Equal orders fall back to ordinal name comparison.
                /// </summary>
                public int Compare(Category x, Category y)
                {
                    if (x.Name == y.Name)
                    {
                        return 0;
                    }

                    int result = x.Order - y.Order;
                    return result != 0 ? result : string.CompareOrdinal(x.Name, y.Name);
                }
            }
        }

        public class Subcategory
        {
            public readonly string Name;

            public Subcategory(string name)
            {
                Name = name;
            }

            public override bool Equals(object obj)
            {
                return obj != null && obj.GetType() == typeof(Subcategory) && ((Subcategory)obj).Name == Name;
            }

            public override int GetHashCode()
            {
                return Name.GetHashCode();
            }

            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// Comparator implementation
            /// </summary>
            public class SubcategoryComparer : IComparer<Subcategory>
            {
                /// <summary>
                /// Largest SubcategoryOrder seen for each subcategory name among the achievements
                /// passed to the constructor.
                /// </summary>
                private readonly Dictionary<string, int> subcategoryOrders = new Dictionary<string, int>();


                public SubcategoryComparer(AchievedAchievementWrapper[] achievements)
                {
                    for (int i = 0; i < achievements.Length; i++)
                    {
                        AchievedAchievementWrapper achievement = achievements[i];
                        // A name with no entry yet comes back without a value, which the test
                        // below treats as a reason to store.
                        int? subcateOrder = subcategoryOrders.GetOrDefault(achievement.SubcategoryName);

                        // Stores the order when there is no entry yet or the stored one is
                        // smaller, so the map keeps the maximum: orders 3, 1, 7 for one name leave
                        // 3, then 3, then 7.
                        if (!subcateOrder.HasValue || !(subcateOrder.HasValue ? subcateOrder.GetValueOrDefault() >= achievement.SubcategoryOrder : false))
                        {
                            subcategoryOrders[achievement.SubcategoryName] = achievement.SubcategoryOrder;
                        }
                    }
                }


                /// <summary>
                /// Sorts subcategories by the largest order among their achievements; two
                /// subcategories with the same maximum are ordered by name.
                /// </summary>
                public int Compare(Subcategory x, Subcategory y)
                {
                    // Indexing throws KeyNotFoundException for a name absent from the
                    // constructor's array. The comparer must therefore be built from the same
                    // achievements that fill the dictionary, as ParseSubcategories does.
                    int result = subcategoryOrders[x.Name] - subcategoryOrders[y.Name];
                    return result != 0 ? result : string.CompareOrdinal(x.Name, y.Name);
                }
            }
        }

        /// <summary>
        /// Total is the number of achievements in the payload and Achieved how many of them carry
        /// the Achieved flag; the constructor fills both.
        /// </summary>
        public int Total;
        public int Achieved;
        /// <summary>
        /// Maps each category to its subcategories, and each subcategory to achievements ordered by
        /// SubcategoryOrder. Achievements whose category has no translation in "ctrans" are left
        /// out here but still count in Total and Achieved.
        /// </summary>
        public IDictionary<Category, IDictionary<Subcategory, AchievedAchievementWrapper[]>> Categories;


        public AchievementList(ISFSObject achievedAchievementsParams)
        {
            string[] ctrans = achievedAchievementsParams.GetUtfStringArray("ctrans");
            Dictionary<string, string> catLocales = ParseCategoryLocalizations(ctrans);
            ISFSArray achievementsSfs = achievedAchievementsParams.GetSFSArray("a");

            AchievedAchievementWrapper[] achievements = AchievedAchievementWrapper.FromSfsArray(achievementsSfs);
            Total = achievements.Length;

            for (int i = 0; i < achievements.Length; ++i)
            {
                if (achievements[i].Achieved)
                {
                    Achieved++;
                }
            }

            Categories = ParseCategories(catLocales, achievements);
        }


        /// <summary>
        /// Reads ctrans as consecutive pairs: an even index holds a category name and the next
        /// index its localized name, so four entries give two map entries. An odd length sends the
        /// last ctrans[i + 1] out of range, and a repeated name makes Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, string> ParseCategoryLocalizations(string[] ctrans)
        {
            Dictionary<string, string> catLocales = new Dictionary<string, string>();

            for (int i = 0; i < ctrans.Length; i += 2)
            {
                catLocales.Add(ctrans[i], ctrans[i + 1]);
            }

            return catLocales;
        }

        private static IDictionary<Category, IDictionary<Subcategory, AchievedAchievementWrapper[]>> ParseCategories(IDictionary<string, string> catLocales, AchievedAchievementWrapper[] achievements)
        {
            Category.CategoryComparer comparator = new Category.CategoryComparer();
            SortedDictionary<Category, IDictionary<Subcategory, AchievedAchievementWrapper[]>> categories = new SortedDictionary<Category, IDictionary<Subcategory, AchievedAchievementWrapper[]>>(comparator);

            for (int i = 0; i < achievements.Length; ++i)
            {
                string catName = achievements[i].CategoryName;

                // A category with no translation is logged and skipped, with one warning for each
                // such achievement.
                if (!catLocales.ContainsKey(catName))
                {
                    PSLog.W(CommonLogCategories.Achievements, true)(PSLog.Format("Not found: [{0}] in catLocales when ParsingCategories", catName));
                    continue;
                }

                // The key takes its Order and localized name from the first achievement seen with
                // this category name.
                Category category = new Category(catName, achievements[i].CategoryOrder, catLocales[catName]);

                // Each category is built the first time its name is met. The inner loop rescans
                // the whole array to gather every achievement with that name, so the work grows
                // with the square of the array length.
                if (!categories.ContainsKey(category))
                {
                    // Capacity is the full array length, an upper bound on one category's share.
                    List<AchievedAchievementWrapper> categoryAchievements = new List<AchievedAchievementWrapper>(achievements.Length);

                    for (int j = 0; j < achievements.Length; ++j)
                    {
                        if (achievements[j].CategoryName == category.Name)
                        {
                            categoryAchievements.Add(achievements[j]);
                        }
                    }

                    categories[category] = ParseSubcategories(categoryAchievements.ToArray());
                }
            }

            return categories;
        }

        private static IDictionary<Subcategory, AchievedAchievementWrapper[]> ParseSubcategories(AchievedAchievementWrapper[] achievements)
        {
            // The comparer sees only this category's achievements, so subcategory ordering is
            // decided per category.
            Subcategory.SubcategoryComparer comparator = new Subcategory.SubcategoryComparer(achievements);
            SortedDictionary<Subcategory, AchievedAchievementWrapper[]> subcategories = new SortedDictionary<Subcategory, AchievedAchievementWrapper[]>(comparator);

            for (int i = 0; i < achievements.Length; ++i)
            {
                AchievedAchievementWrapper achievement = achievements[i];
                Subcategory subcategory = new Subcategory(achievement.SubcategoryName);

                // The first sighting of a subcategory name collects all its achievements from this
                // category's array. Later sightings match the existing key through the comparer,
                // which gives 0 for the same name, and are skipped.
                if (!subcategories.ContainsKey(subcategory))
                {
                    List<AchievedAchievementWrapper> subTempList = new List<AchievedAchievementWrapper>();

                    for (int j = 0; j < achievements.Length; ++j)
                    {
                        if (achievements[j].SubcategoryName == subcategory.Name)
                        {
                            subTempList.Add(achievements[j]);
                        }
                    }

                    // Sorts ascending by SubcategoryOrder, so 3, 1, 2 become 1, 2, 3. List.Sort is
                    // not stable, so entries with equal orders may come out in any order.
                    subTempList.Sort((x, y) => x.SubcategoryOrder - y.SubcategoryOrder);
                    subcategories[subcategory] = subTempList.ToArray();
                }
            }

            return subcategories;
        }

        public override string ToString()
        {
            // Debug text: each category prints as LocalizedName(Name), followed by its subcategory
            // names and achievements. A ":" follows every subcategory name and achievement, and ",
            // " closes each subcategory and each category.
            string output = "[";

            foreach (KeyValuePair<Category, IDictionary<Subcategory, AchievedAchievementWrapper[]>> pair in Categories)
            {
                output += pair.Key + ":";

                foreach (KeyValuePair<Subcategory, AchievedAchievementWrapper[]> innerPair in pair.Value)
                {
                    output += innerPair.Key + ":";

                    foreach (AchievedAchievementWrapper achievement in innerPair.Value)
                    {
                        output += achievement;
                        output += ":";
                    }

                    output += ", ";
                }
                output += ", ";
            }

            output += "]";

            return output;
        }
    }
}
