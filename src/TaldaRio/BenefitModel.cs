/*
 * Wraps benefit payloads as typed read-only views. BenefitApiRestModel and BenefitSummary read
 * fields by key with fallback defaults, and each maps the "type" string to its own enum inside
 * UpdateObject. FilterBenefitsModel exposes one "benefit" entry either as a full
 * BenefitApiRestModel or as a BenefitSummary. ItemSummary is the nested item view that a
 * BenefitSummary holds. The typed value getters of BenefitApiRestModel depend on BenefitType, so
 * they return only their zero defaults until UpdateObject has run.
 */
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio {
    /// <summary>
    /// Most properties read their key from the wrapped object each time they are accessed; only
    /// BenefitType is stored, and only UpdateObject writes it.
    /// </summary>
    public class BenefitApiRestModel : SFSObjectWrapper<BenefitApiRestModel> {
        public BenefitApiRestModel(Hashtable rawObj) : base(rawObj) { }

        public int Id {
            get { return GetInt("id", -1); }
        }
        
        public string Description {
            get { return GetString("description", string.Empty); }
        }

        /// <summary>
        /// Holds Graphic (value 0) until UpdateObject assigns it, so IntValue, DoubleValue and
        /// StringValue return their defaults before then.
        /// </summary>
        public BenefitTypeEnum BenefitType { get; private set; }

        /// <summary>
        /// Each member has the same number as its counterpart in BenefitSummary.BenefitType, so a
        /// cast between the two enums keeps the meaning.
        /// </summary>
        public enum BenefitTypeEnum{
            Unkown = -1,
            Graphic = 0,
            Action = 1,
            Integer = 2,
            String = 3,
            Item = 4,
            Double = 5
        }

        /// <summary>
        /// Gated on BenefitType: a benefit typed "DOUBLE" with value 2 gives 0 here, because the
        /// type is not Integer.
        /// </summary>
        public int IntValue {
            get { return BenefitType == BenefitTypeEnum.Integer ? GetInt("value", 0) : 0; }
        }

        public double DoubleValue {
            get { return BenefitType == BenefitTypeEnum.Double ? GetDouble("value", 0) : 0; }
        }
        
        public string StringValue {
            get { return BenefitType == BenefitTypeEnum.String ? GetString("value", string.Empty) : string.Empty; }
        }

        public GraphicResourcesData Graphic {
            get { return SFSObjectWrapper<GraphicResourcesData>.CreateOrNull(GetObject("graphic", null)); }
        }

        public Item Item {
            get { return SFSObjectWrapper<Item>.CreateOrNull(GetObject("item", null)); }
        }

        public string Translation {
            get { return GetString("translation", string.Empty); }
        }

        /// <summary>
        /// Reads the same "value" key as IntValue but does not check BenefitType first.
        /// </summary>
        public int Value {
            get { return GetInt("value", 0); }
        }

        /// <summary>
        /// Defaults to 1, not 0, so a benefit without an "amount" entry counts as a single unit.
        /// </summary>
        public int Amount {
            get { return GetInt("amount", 1); }
        }

        public override void UpdateObject() {
            base.UpdateObject();

            // Matching is exact and case sensitive; any other string, and the empty-string
            // fallback for a missing "type", becomes Unkown.
            switch(GetString("type", string.Empty)) {
                case "INTEGER":
                    BenefitType = BenefitTypeEnum.Integer;
                    break;
                case "GRAPHIC":
                    BenefitType = BenefitTypeEnum.Graphic;
                    break;
                case "ACTION":
                    BenefitType = BenefitTypeEnum.Action;
                    break;
                case "STRING":
                    BenefitType = BenefitTypeEnum.String;
                    break;
                case "DOUBLE":
                    BenefitType = BenefitTypeEnum.Double;
                    break;
                case "ITEM":
                    BenefitType = BenefitTypeEnum.Item;
                    break;
                default:
                    BenefitType = BenefitTypeEnum.Unkown;
                    break;
            }
        }
    }

    /// <summary>
    /// Lighter benefit view. UpdateObject fills the public fields Type and Item, and the remaining
    /// properties read their keys on demand.
    /// </summary>
    public class BenefitSummary : SFSObjectWrapper<BenefitSummary> {
        public BenefitType Type;
        public ItemSummary Item;

        public BenefitSummary(object obj) : base(obj) { }

        public int Id {
            get { return GetInt("id", -1); }
        }

        public string Description {
            get { return GetString("description", string.Empty); }
        }

        /// <summary>
        /// Prefers "intVal" and falls back to "value" when "intVal" yields -1, its default; e.g.
        /// {"value": 500} gives 500 and {"intVal": 7} gives 7.
        /// </summary>
        public int IntVal {
            get {
                int intVal = GetInt("intVal", -1);
                if(intVal == -1) {
                    intVal = GetInt("value", 0);
                }
                return intVal;
            }
        }

        /// <summary>
        /// Any negative "doubleVal", not only the -1 default, falls back to "value"; e.g. a stored
        /// -0.5 is replaced by the "value" entry or 0.
        /// </summary>
        public double DoubleVal {
            get {
                double doubleVal = GetDouble("doubleVal", -1);
                if(doubleVal < 0) {
                    doubleVal = GetDouble("value", 0);
                }
                return doubleVal;
            }
        }

        public string StrVal {
            get { return GetString("strVal", string.Empty); }
        }

        public int ItemAmount {
            get { return GetInt("itemAmount", 0); }
        }

        public string Graphic {
            get { return GetString("graphic", string.Empty); }
        }

        public int Quantity {
            get { return GetInt("quantity", 0); }
        }

        public string Translation {
            get { return GetString("translation", string.Empty); }
        }
        public string Image {
            get { return GetString("image", string.Empty); }
        }

        public override void UpdateObject() {
            base.UpdateObject();
            // Rebuilt from the "item" entry on every UpdateObject call, through CreateOrEmpty
            // rather than the CreateOrNull used by BenefitApiRestModel.Item.
            Item = SFSObjectWrapper<ItemSummary>.CreateOrEmpty(GetObject("item", null));

            // Uses the same string-to-enum mapping as BenefitApiRestModel.UpdateObject, so the two
            // switches must change together to stay consistent.
            switch(GetString("type", string.Empty)) {
                case "INTEGER":
                    Type = BenefitType.Integer;
                    break;
                case "GRAPHIC":
                    Type = BenefitType.Graphic;
                    break;
                case "ACTION":
                    Type = BenefitType.Action;
                    break;
                case "STRING":
                    Type = BenefitType.String;
                    break;
                case "DOUBLE":
                    Type = BenefitType.Double;
                    break;
                case "ITEM":
                    Type = BenefitType.Item;
                    break;
                default:
                    Type = BenefitType.Unkown;
                    break;
            }
        }

        public enum BenefitType {
            Unkown = -1,
            Graphic,
            Action,
            Integer,
            String,
            Item,
            Double
        }
    }

    /// <summary>
    /// Both properties read the same "benefit" entry, Benefit through CreateOrNull and
    /// BenefitSummary through CreateOrEmpty; neither result is cached between reads.
    /// </summary>
    public class FilterBenefitsModel : SFSObjectWrapper<FilterBenefitsModel> {
        public FilterBenefitsModel(Hashtable rawObj) : base(rawObj) { }

        public BenefitApiRestModel Benefit {
            get { return SFSObjectWrapper<BenefitApiRestModel>.CreateOrNull(GetObject("benefit", null)); }
        }

        public BenefitSummary BenefitSummary {
            get { return SFSObjectWrapper<BenefitSummary>.CreateOrEmpty(GetObject("benefit", null)); }
        }
    }

    /// <summary>
    /// Every field is read from the wrapped object, with -1 as the default for Id and empty strings
    /// for the text fields.
    /// </summary>
    public class ItemSummary : SFSObjectWrapper<ItemSummary> {
        public ItemSummary(object obj) : base(obj) { }

        public int Id {
            get { return GetInt("id", -1); }
        }

        public string Title {
            get { return GetString("title", string.Empty); }
        }

        public string Description {
            get { return GetString("description", string.Empty); }
        }

        public string StoreGraphic {
            get { return GetString("storeGraphic", string.Empty); }
        }
    }
}
