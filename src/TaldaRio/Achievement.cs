/*
 * Wrappers that read achievement data out of SmartFox SFS objects. Achievement<T> copies the
 * common fields into properties in UpdateObject, using fixed keys and a default for each missing
 * value. Its identity is defined by runtime type plus Id. AchievementSimple is the plain closed
 * form. AchievementExt adds progress and ordering fields read live from the wrapped object, a
 * factory that keeps only type "A" entries from an SFS array, and a comparer by subcategory order.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;

namespace TaldaRio {

    public class AchievementSimple : Achievement<AchievementSimple> {

        public AchievementSimple(System.Object obj) : base(obj) { }
    }

    public class Achievement<T> : SFSObjectWrapper<T> where T : class {

        public List<Benefit> benefits;

        public int Points { get; protected set; }
        public string Id { get; protected set; }
        public string Title { get; protected set; }
        public string Description { get; protected set; }
        public string Category { get; protected set; }
        public string ImageUrl { get; protected set; }
        public bool DirectShare { get; protected set; }
        public bool HasFacebookUrl { get; protected set; }
        public string FacebookUrl { get; protected set; }
        public string Type { get; protected set; }
        /// <summary>
        /// True only when both Id and Title are non-empty. UpdateObject stores string.Empty for a
        /// missing key, so an entry lacking either field is invalid.
        /// </summary>
        public bool IsValid { get { return !string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(Title); } }

        public Achievement(System.Object obj) : base(obj) { }

        public override void UpdateObject() {
            base.UpdateObject();
            // A missing "ben" key falls back to an empty SFSArray, so the benefit list is always
            // built from some array.
            benefits = SFSObjectWrapper<Benefit>.CreateFromArray(GetCollection("ben", new SFSArray()));
            Points = GetInt("points", 0);
            Id = GetString("id", string.Empty);
            Title = GetString("title", string.Empty);
            Description = GetString("description", string.Empty);
            Category = GetString("category", string.Empty);
            ImageUrl = GetString("image", string.Empty);
            DirectShare = GetBool("directShare", false);
            // HasFacebookUrl depends only on whether the "fb" key is present. FacebookUrl falls
            // back to null, unlike the other strings, which fall back to string.Empty.
            HasFacebookUrl = ContainsKey("fb");
            FacebookUrl = GetString("fb", null);
            Type = GetString("t", null);
        }

        public bool IsTypeA() {
            // Exact, case-sensitive match. A missing "t" key leaves Type null, so the result is
            // false.
            return Type != null && Type.Equals("A");
        }

        public override bool Equals(object obj) {
            // Equal only when the runtime types match and the Ids are equal, so an
            // AchievementSimple and an AchievementExt with the same Id are not equal.
            return obj != null && obj.GetType() == GetType() && ((Achievement<T>)obj).Id == Id;
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override string ToString() {
            string res = "\nAchievement [id=" + Id +
                ", imageUrl=" + ImageUrl +
                ", points=" + Points +
                ", title=" + Title +
                ", description=" + Description +
                ", category=" + Category +
                ", [benefits=";
            // Benefits are appended back to back with no separator between them.
            for(int i = 0; i < benefits.Count; i++) {
                res += benefits[i].ToString();
            }
            return res + "]";
        }
    }

    public class AchievementExt : Achievement<AchievementExt> {

        /// <summary>
        /// These getters read the wrapped object on every access instead of being copied in
        /// UpdateObject. CategoryName reads the same "category" key as Category.
        /// </summary>
        public bool Achieved { get { return GetBool("achieved", false); } }
        public string CategoryName { get { return GetString("category", string.Empty); } }
        public int CategoryOrder { get { return GetInt("c_ord", 0); } }
        public string SubcategoryName { get { return GetString("subcategory", string.Empty); } }
        public int SubcategoryOrder { get { return GetInt("ord", 0); } }

        public AchievementExt(System.Object obj) : base(obj) { }

        public static AchievementExt[] FromSfsArray(ISFSArray achievArray) {
            List<AchievementExt> list = new List<AchievementExt>();
            for(int i = 0; i < achievArray.Size(); i++) {
                AchievementExt achiev = CreateOrNull(achievArray.GetSFSObject(i));
                // Entries for which CreateOrNull returns null, and those whose type is not exactly
                // "A", are skipped. The rest keep their array order, and an empty input gives an
                // empty array.
                if(achiev != null && achiev.IsTypeA()) {
                    list.Add(achiev);
                }
            }
            return list.ToArray();
        }

        public override bool Equals(object obj) {
            return obj != null && obj.GetType() == typeof(AchievementExt) && ((AchievementExt)obj).Id == Id;
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override string ToString() {
            return base.ToString()
                + " - [Achieved=" + Achieved
                + ", categoryName=" + CategoryName
                + ", categoryOrder=" + CategoryOrder
                + ", subcategoryName=" + SubcategoryName
                + ", subcategoryOrder=" + SubcategoryOrder + "]\n";
        }

        public class AchievementExtComparater : IComparer<AchievementExt> {
            public int Compare(AchievementExt x, AchievementExt y) {
                // Sorts by ascending SubcategoryOrder: for orders 2 and 5 the result is 2 - 5 =
                // -3, so x comes first.
                return x.SubcategoryOrder - y.SubcategoryOrder;
            }
        }
    }
}
