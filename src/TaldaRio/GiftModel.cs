/*
 * Wraps one gift record received as a loosely typed server object and exposes it as typed values.
 * Scalar properties such as Id, Message, Value and the dates read their key from the wrapped data
 * on every access, each with its own fallback. UpdateObject runs the base refresh first. It then
 * rebuilds the nested Receiver, VideoGame, Sender, Item and Benefit wrappers and turns the
 * "description", "type", "collected" and "reason" strings into enum fields. Those enum fields are
 * assigned only in UpdateObject, so until it has run they hold their enum's first member.
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Model.Friend;
using System;

namespace TaldaRio
{
    public class GiftModel : SFSObjectWrapper<GiftModel>
    {
        /// <summary>
        /// Set from the "description" string in UpdateObject, where anything other than the three
        /// known keys gives Unknown. Coins is the first member, so a GiftModel whose UpdateObject
        /// has not run reports Coins.
        /// </summary>
        public enum DescriptionEnum
        {
            Coins,
            Credits,
            Item,
            Unknown
        };

        /// <summary>
        /// Set from the "type" string by exact, case-sensitive match. Any other string, including
        /// an empty one, becomes Unknown.
        /// </summary>
        public enum TypeEnum
        {
            Graphic,
            Integer,
            String,
            Item,
            Double,
            Benefit,
            Unknown
        };

        /// <summary>
        /// The switch in UpdateObject maps lookup-table index n to the member at position n. For
        /// example, index 9 from "bingo.card.gift" gives BINGO_CARD_GIFT. Adding a reason needs a
        /// table entry, a case and a member kept in the same order.
        /// </summary>
        public enum ReasonEnum
        {
            GIVE_ADMIN,
            GIVE_LEVELUP,
            GIVE_AFFILIATE,
            GIVE_SERVER,
            GIVE_FRIEND_GIFT,
            GIVE_FRIEND_BUY,
            GIVE_FRIEND_PAYMENT,
            GIVE_FRIEND_INVENTARY,
            GIVE_RANKWEEK_WINNER,
            BINGO_CARD_GIFT,
            GIVE_REQUEST,
            RESTAURANT_FREESPIN,
            GIVE_TOURNAMENT_WINNER,
            GIVE_SUBSCRIPTION,
            GIVE_FASTPROMO,
            GIVE_LUCKYBALL,
            GIVE_ACTION,
            GIVE_MINIGAME,
            GIVE_CHEST,
            GIVE_QUIZ,
            WOF_MYSTERYPRIZE,
            LOCOSLOTS_FREE_SPIN,
            AFFILIATE_INSTALL,
            GUEST_MERGE,
            GIVE_BINGOTOURNAMENT_WINNER
        }

        /// <summary>
        /// This enum has no Unknown member, so an unrecognised "collected" string assigns nothing
        /// and the field keeps its earlier value.
        /// </summary>
        public enum CollectedEnum
        {
            Pending,
            Collected,
            Rejected
        }

        /// <summary>
        /// Description and Type are replaced on every UpdateObject call, because every path through
        /// their parsing blocks ends in an assignment.
        /// </summary>
        public DescriptionEnum Description;
        public TypeEnum Type;
        /// <summary>
        /// Receiver, VideoGame and Sender are rebuilt by UpdateObject from the "receiver",
        /// "videogame" and "sender" keys, with null passed as the fallback object.
        /// </summary>
        public User Receiver;
        public VideoGame VideoGame;
        public User Sender;
        /// <summary>
        /// Reason and Collected are assigned only when their string is recognised. Otherwise they
        /// keep the value from an earlier UpdateObject call, or the first enum member on a fresh
        /// instance.
        /// </summary>
        public ReasonEnum Reason;
        public CollectedEnum Collected;

        // CONSTRUCTOR
        public GiftModel(object obj) : base(obj)
        {
        }

        /// <summary>
        /// Falls back to -1 when "id" is absent.
        /// </summary>
        public int Id
        {
            get
            {
                return GetInt("id", -1);
            }
        }

        public string Message
        {
            get
            {
                // Falls back to an empty string, not null.
                return GetString("message", string.Empty);
            }
        }

        /// <summary>
        /// Date and Expires are returned as raw long values with no conversion, and both fall back
        /// to 0 when absent.
        /// </summary>
        public long Date
        {
            get
            {
                return GetLong("date", 0);
            }
        }

        public long Expires
        {
            get
            {
                return GetLong("expires", 0);
            }
        }

        /// <summary>
        /// Unlike the other numeric properties, Aggregation falls back to 1 when the key is absent.
        /// </summary>
        public int Aggregation
        {
            get
            {
                return GetInt("aggregation", 1);
            }
        }

        /// <summary>
        /// Read as a raw long, 0 when absent; it is independent of the Collected enum.
        /// </summary>
        public long CollectedDate
        {
            get
            {
                return GetLong("collectedDate", 0);
            }
        }

        public int Value
        {
            get
            {
                // Falls back to -1 when "value" is absent.
                return GetInt("value", -1);
            }
        }

        /// <summary>
        /// StatusCollected reads a boolean key separate from the "collected" string parsed into
        /// Collected, so the two are read independently and can disagree.
        /// </summary>
        public bool StatusCollected
        {
            get
            {
                return GetBool("statusCollected", false);
            }
        }

        /// <summary>
        /// Item and Benefit have private setters and are assigned only in UpdateObject.
        /// </summary>
        public Item Item { get; private set; }

        public BenefitApiRestModel Benefit { get; private set; }

        /// <summary>
        /// Each parsing block below sits in its own brace scope, so the local variable lower can be
        /// declared again in the next block.
        /// </summary>
        public override void UpdateObject()
        {
            // The base refresh comes first, and every read below goes through the base class's Get
            // methods.
            base.UpdateObject();
            // A new wrapper is created for each nested key on every call; no earlier wrapper
            // instance is reused.
            Receiver = SFSObjectWrapper<User>.CreateOrNull(GetObject("receiver", null));
            VideoGame = SFSObjectWrapper<VideoGame>.CreateOrNull(GetObject("videogame", null));
            Sender = SFSObjectWrapper<User>.CreateOrNull(GetObject("sender", null));
            Item = SFSObjectWrapper<Item>.CreateOrNull(GetObject("item", null));
            Benefit = SFSObjectWrapper<BenefitApiRestModel>.CreateOrNull(GetObject("benefit", null));

            {
                // Ordinal, case-sensitive matching applies: "lobby.coins" gives Coins, while
                // "Lobby.Coins" or "lobby.points" ends in Unknown.
                string lower = GetString("description", string.Empty);

                // A null string also ends in Unknown, the same result as an empty one.
                if (lower != null)
                {
                    // The negated tests nest so that each else branch handles its match, and only
                    // a string matching none of the three reaches the inner Unknown assignment.
                    if (!(lower == "lobby.coins")) // coins
                    {
                        if (!(lower == "lobby.credits")) // credits
                        {
                            if (!(lower == "lobby.item")) // item
                            {
                                Description = DescriptionEnum.Unknown;
                            }
                            else
                            {
                                Description = DescriptionEnum.Item;
                            }
                        }
                        else
                        {
                            Description = DescriptionEnum.Credits;
                        }
                    }
                    else
                    {
                        Description = DescriptionEnum.Coins;
                    }
                }
                else
                {
                    Description = DescriptionEnum.Unknown;
                }
            }

            {
                // The type names are upper case: "DOUBLE" gives Double, while "double" or an empty
                // string gives Unknown.
                string lower = GetString("type", string.Empty);

                if (lower != null)
                {
                    if (!(lower == "GRAPHIC")) // GRAPHIC
                    {
                        if (!(lower == "INTEGER")) // INTEGER
                        {
                            if (!(lower == "STRING")) // STRING
                            {
                                if (!(lower == "ITEM")) // ITEM
                                {
                                    if (!(lower == "DOUBLE")) // DOUBLE
                                    {
                                        if (!(lower == "BENEFIT")) // BENEFIT
                                        {
                                            Type = TypeEnum.Unknown;
                                        }
                                        else
                                        {
                                            Type = TypeEnum.Benefit;
                                        }
                                    }
                                    else
                                    {
                                        Type = TypeEnum.Double;
                                    }
                                }
                                else
                                {
                                    Type = TypeEnum.Item;
                                }
                            }
                            else
                            {
                                Type = TypeEnum.String;
                            }
                        }
                        else
                        {
                            Type = TypeEnum.Integer;
                        }
                    }
                    else
                    {
                        Type = TypeEnum.Graphic;
                    }
                }
                else
                {
                    Type = TypeEnum.Unknown;
                }
            }

            {
                // Only the three upper-case names assign a value. An empty, null or different
                // string skips every branch, so Collected keeps its previous value, which is
                // Pending on a fresh instance.
                string lower = GetString("collected", string.Empty);

                if (lower != null)
                {
                    if (!(lower == "PENDING")) // PENDING
                    {
                        if (!(lower == "COLLECTED")) // COLLECTED
                        {
                            if (lower == "REJECTED") // REJECTED
                            {
                                Collected = CollectedEnum.Rejected;
                            }
                        }
                        else
                        {
                            Collected = CollectedEnum.Collected;
                        }
                    }
                    else
                    {
                        Collected = CollectedEnum.Pending;
                    }
                }
            }

            {
                // Reason keys are mixed case, such as "give.levelUp", and are compared exactly.
                string lower = GetString("reason", string.Empty);

                if (lower != null)
                {
                    // The 25-entry table is rebuilt on every call and gives each reason string the
                    // index of its ReasonEnum member. Dictionary's default string comparer is
                    // ordinal and case-sensitive, so "give.levelup" is not found.
                    Dictionary<string, int> switchTable = new Dictionary<string, int>(25)
                        {
                            {
                                "give.admin",
                                0
                            },

                            {
                                "give.levelUp",
                                1
                            },

                            {
                                "give.affiliate",
                                2
                            },

                            {
                                "give.server",
                                3
                            },

                            {
                                "give.friend.gift",
                                4
                            },

                            {
                                "give.friend.buy",
                                5
                            },

                            {
                                "give.friend.payment",
                                6
                            },

                            {
                                "give.friend.inventary",
                                7
                            },

                            {
                                "give.rankweek.winner",
                                8
                            },

                            {
                                "bingo.card.gift",
                                9
                            },

                            {
                                "give.request",
                                10
                            },

                            {
                                "restaurant.freespin",
                                11
                            },

                            {
                                "give.tournament.winner",
                                12
                            },

                            {
                                "give.subscription",
                                13
                            },

                            {
                                "give.fastPromo",
                                14
                            },

                            {
                                "give.luckyBall",
                                15
                            },

                            {
                                "give.action",
                                16
                            },

                            {
                                "give.minigame",
                                17
                            },

                            {
                                "give.chest",
                                18
                            },

                            {
                                "give.quiz",
                                19
                            },

                            {
                                "wof.mysteryPrize",
                                20
                            },

                            {
                                "locoSlots.free.spins",
                                21
                            },

                            {
                                "affiliate.install",
                                22
                            },

                            {
                                "guest.merge",
                                23
                            },

                            {
                                "give.bingoTournament.winner",
                                24
                            }
                        };
                    int num;
                    // A string missing from the table, such as the empty fallback, skips the
                    // switch and leaves Reason unchanged.
                    if (switchTable.TryGetValue(lower, out num))
                    {
                        // Example: "give.fastPromo" looks up index 14, and case 14 assigns
                        // GIVE_FASTPROMO.
                        switch (num)
                        {
                            case 0:
                                {
                                    Reason = ReasonEnum.GIVE_ADMIN;
                                    break;
                                }

                            case 1:
                                {
                                    Reason = ReasonEnum.GIVE_LEVELUP;
                                    break;
                                }

                            case 2:
                                {
                                    Reason = ReasonEnum.GIVE_AFFILIATE;
                                    break;
                                }

                            case 3:
                                {
                                    Reason = ReasonEnum.GIVE_SERVER;
                                    break;
                                }

                            case 4:
                                {
                                    Reason = ReasonEnum.GIVE_FRIEND_GIFT;
                                    break;
                                }

                            case 5:
                                {
                                    Reason = ReasonEnum.GIVE_FRIEND_BUY;
                                    break;
                                }

                            case 6:
                                {
                                    Reason = ReasonEnum.GIVE_FRIEND_PAYMENT;
                                    break;
                                }

                            case 7:
                                {
                                    Reason = ReasonEnum.GIVE_FRIEND_INVENTARY;
                                    break;
                                }

                            case 8:
                                {
                                    Reason = ReasonEnum.GIVE_RANKWEEK_WINNER;
                                    break;
                                }

                            case 9:
                                {
                                    Reason = ReasonEnum.BINGO_CARD_GIFT;
                                    break;
                                }

                            case 10:
                                {
                                    Reason = ReasonEnum.GIVE_REQUEST;
                                    break;
                                }

                            case 11:
                                {
                                    Reason = ReasonEnum.RESTAURANT_FREESPIN;
                                    break;
                                }

                            case 12:
                                {
                                    Reason = ReasonEnum.GIVE_TOURNAMENT_WINNER;
                                    break;
                                }

                            case 13:
                                {
                                    Reason = ReasonEnum.GIVE_SUBSCRIPTION;
                                    break;
                                }

                            case 14:
                                {
                                    Reason = ReasonEnum.GIVE_FASTPROMO;
                                    break;
                                }

                            case 15:
                                {
                                    Reason = ReasonEnum.GIVE_LUCKYBALL;
                                    break;
                                }

                            case 16:
                                {
                                    Reason = ReasonEnum.GIVE_ACTION;
                                    break;
                                }

                            case 17:
                                {
                                    Reason = ReasonEnum.GIVE_MINIGAME;
                                    break;
                                }

                            case 18:
                                {
                                    Reason = ReasonEnum.GIVE_CHEST;
                                    break;
                                }

                            case 19:
                                {
                                    Reason = ReasonEnum.GIVE_QUIZ;
                                    break;
                                }

                            case 20:
                                {
                                    Reason = ReasonEnum.WOF_MYSTERYPRIZE;
                                    break;
                                }

                            case 21:
                                {
                                    // The table key is "locoSlots.free.spins" in the plural, while
                                    // the member is LOCOSLOTS_FREE_SPIN.
                                    Reason = ReasonEnum.LOCOSLOTS_FREE_SPIN;
                                    break;
                                }

                            case 22:
                                {
                                    Reason = ReasonEnum.AFFILIATE_INSTALL;
                                    break;
                                }

                            case 23:
                                {
                                    Reason = ReasonEnum.GUEST_MERGE;
                                    break;
                                }

                            case 24:
                                {
                                    // Index 24 is the last entry in the table, matching the last
                                    // enum member.
                                    Reason = ReasonEnum.GIVE_BINGOTOURNAMENT_WINNER;
                                    break;
                                }
                        }
                    }
                }
            }
        }
    }
}
