/*
 * Client-side proxy for the IGmUser actor interface. Each call packs its arguments into the
 * matching IGmUser_PayloadTable invoke object, wraps it in a RequestMessage and hands it to the
 * InterfacedActorRef base for delivery to Target. The public methods go through SendRequestAndWait
 * and return the base's Task. The explicit IGmUser_NoReply implementations send the same payloads
 * with SendRequest and return nothing. WithRequestWaiter and WithTimeout return new references
 * over the same Target, so those settings change per copy rather than on a shared instance.
 */
namespace Domain
{
    using Akka.Interfaced;
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Implements both IGmUser and IGmUser_NoReply on one object. Which set of methods a caller
    /// reaches depends only on the static type it holds: the class itself or the IGmUser_NoReply
    /// view.
    /// </summary>
    public class GmUserRef : InterfacedActorRef, IGmUser, IInterfacedActor, IGmUser_NoReply
    {
        /// <summary>
        /// Reports IGmUser, not the no-reply interface, as the target interface; every payload type
        /// likewise returns typeof(IGmUser) from GetInterfaceType.
        /// </summary>
        public override Type InterfaceType =>  typeof(IGmUser);

        /// <summary>
        /// Passes a null target to the base; the other constructors are the ones that set a real
        /// target.
        /// </summary>
        public GmUserRef() : base(null)
        {
        }

        /// <summary>
        /// Takes only a target. SurrogateForIGmUser uses this form when rebuilding a reference, so
        /// a deserialized reference carries no request waiter or timeout of its own.
        /// </summary>
        public GmUserRef(IRequestTarget target) : base(target)
        {
        }

        /// <summary>
        /// Full form used by WithRequestWaiter and WithTimeout; a null timeout is passed through to
        /// the base unchanged.
        /// </summary>
        public GmUserRef(IRequestTarget target, IRequestWaiter requestWaiter, TimeSpan? timeout = null) : base(target, requestWaiter, timeout)
        {
        }

        /// <summary>
        /// Returns this same instance typed as IGmUser_NoReply, not a copy, so Target, waiter and
        /// timeout are shared. Through that view the explicit implementations below send without
        /// waiting for a reply.
        /// </summary>
        public IGmUser_NoReply WithNoReply() => 
            this;

        /// <summary>
        /// Copies Target and Timeout into a new reference with the given waiter. The current
        /// instance is unchanged, so callers must use the returned reference.
        /// </summary>
        public GmUserRef WithRequestWaiter(IRequestWaiter requestWaiter) => 
            new GmUserRef(base.Target, requestWaiter, base.Timeout);

        /// <summary>
        /// Same pattern as WithRequestWaiter: the new reference keeps Target and RequestWaiter and
        /// takes the new timeout. For example, WithTimeout(TimeSpan.FromSeconds(5)) leaves the
        /// original with its old timeout.
        /// </summary>
        public GmUserRef WithTimeout(TimeSpan? timeout) => 
            new GmUserRef(base.Target, base.RequestWaiter, timeout);

        /// <summary>
        /// Each awaitable method has this shape: build the payload, set its fields from the
        /// arguments, and return the Task from SendRequestAndWait. IGmUser_PayloadTable lists no
        /// return type for any of these, so the Task carries no result value.
        /// </summary>
        public Task AddPlayBuildingTimeAllByGm(int minutes)
        {
            // The field names and ProtoMember tags of the invoke payload in IGmUser_PayloadTable
            // define what is serialized; minutes is copied in as given, with no range check here.
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.AddPlayBuildingTimeAllByGm_Invoke { 
                    minutes = minutes
                }
            };
            return base.SendRequestAndWait(message1);
        }

        public Task CompleteTownQuestMissionByGm(int missionIndex)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.CompleteTownQuestMissionByGm_Invoke { 
                    missionIndex = missionIndex
                }
            };
            return base.SendRequestAndWait(message1);
        }

        /// <summary>
        /// Dec and Inc pairs take the same argument type and differ only in payload type. The sign
        /// of value is not checked here, so a negative value is forwarded as given.
        /// </summary>
        public Task DecBasicTicketByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecBasicTicketByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        public Task DecGemByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecGemByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        /// <summary>
        /// Gold and total proceeds use BigInteger rather than long, so amounts beyond long.MaxValue
        /// (9,223,372,036,854,775,807) can be sent; the value goes into the payload unchanged.
        /// </summary>
        public Task DecGoldByGm(System.Numerics.BigInteger value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecGoldByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        public Task DecPointByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecPointByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        public Task DecSpecialTicketByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecSpecialTicketByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        public Task DecTotalProceedsByGm(System.Numerics.BigInteger value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecTotalProceedsByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        /// <summary>
        /// Payloads with no arguments are created empty; the payload type alone identifies the
        /// request.
        /// </summary>
        public Task DetachTotemBuffByGm()
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DetachTotemBuffByGm_Invoke()
            };
            return base.SendRequestAndWait(message1);
        }

        public Task FinishTutorialByGm()
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.FinishTutorialByGm_Invoke()
            };
            return base.SendRequestAndWait(message1);
        }

        public Task IncBasicTicketByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncBasicTicketByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        public Task IncGemByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncGemByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        public Task IncGoldByGm(System.Numerics.BigInteger value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncGoldByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        public Task IncPointByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncPointByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        public Task IncSpecialTicketByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncSpecialTicketByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        public Task IncTotalProceedsByGm(System.Numerics.BigInteger value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncTotalProceedsByGm_Invoke { 
                    value = value
                }
            };
            return base.SendRequestAndWait(message1);
        }

        /// <summary>
        /// count is forwarded unvalidated, so zero or negative values reach the receiver as given.
        /// </summary>
        public Task RelocateTownByGm(int count)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.RelocateTownByGm_Invoke { 
                    count = count
                }
            };
            return base.SendRequestAndWait(message1);
        }

        /// <summary>
        /// seconds is sent as an int, so a caller holding a TimeSpan must convert it; for example,
        /// 90 minutes becomes 5400.
        /// </summary>
        public Task SetTimeQuestRemainTimeByGm(int seconds)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.SetTimeQuestRemainTimeByGm_Invoke { 
                    seconds = seconds
                }
            };
            return base.SendRequestAndWait(message1);
        }

        /// <summary>
        /// The explicit IGmUser_NoReply implementations mirror the awaitable methods with identical
        /// payloads but call SendRequest. The caller gets no Task and learns nothing of completion
        /// or failure through this call.
        /// </summary>
        void IGmUser_NoReply.AddPlayBuildingTimeAllByGm(int minutes)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.AddPlayBuildingTimeAllByGm_Invoke { 
                    minutes = minutes
                }
            };
            // SendRequest returns nothing to inspect here, so any failure on the receiving side is
            // not reported back through this method.
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.CompleteTownQuestMissionByGm(int missionIndex)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.CompleteTownQuestMissionByGm_Invoke { 
                    missionIndex = missionIndex
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.DecBasicTicketByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecBasicTicketByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.DecGemByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecGemByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.DecGoldByGm(System.Numerics.BigInteger value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecGoldByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.DecPointByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecPointByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.DecSpecialTicketByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecSpecialTicketByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.DecTotalProceedsByGm(System.Numerics.BigInteger value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DecTotalProceedsByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        /// <summary>
        /// No-argument requests go out as an empty payload, the same as the awaitable
        /// DetachTotemBuffByGm.
        /// </summary>
        void IGmUser_NoReply.DetachTotemBuffByGm()
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.DetachTotemBuffByGm_Invoke()
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.FinishTutorialByGm()
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.FinishTutorialByGm_Invoke()
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.IncBasicTicketByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncBasicTicketByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.IncGemByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncGemByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.IncGoldByGm(System.Numerics.BigInteger value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncGoldByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.IncPointByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncPointByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.IncSpecialTicketByGm(long value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncSpecialTicketByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.IncTotalProceedsByGm(System.Numerics.BigInteger value)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.IncTotalProceedsByGm_Invoke { 
                    value = value
                }
            };
            base.SendRequest(message1);
        }

        void IGmUser_NoReply.RelocateTownByGm(int count)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.RelocateTownByGm_Invoke { 
                    count = count
                }
            };
            base.SendRequest(message1);
        }

        /// <summary>
        /// This is the last of the no-reply pairs. Any new IGmUser method needs both an awaitable
        /// and a no-reply version here, plus an invoke class in IGmUser_PayloadTable for its
        /// payload.
        /// </summary>
        void IGmUser_NoReply.SetTimeQuestRemainTimeByGm(int seconds)
        {
            RequestMessage message1 = new RequestMessage {
                InvokePayload = new IGmUser_PayloadTable.SetTimeQuestRemainTimeByGm_Invoke { 
                    seconds = seconds
                }
            };
            base.SendRequest(message1);
        }
    }
}
