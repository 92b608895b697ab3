/*
 * Actor interface that links social-account ids to users and devices. Each call comes in an
 * awaited form and a void no-reply form. The social calls take a SocialBindType with an id, and
 * the binding calls also take an auth string, plus a user id, a device iid or both.
 */
using Akka.Interfaced;
using System;

namespace Domain
{
    public interface ISocialBinding_NoReply
    {
        void CheckSocialBinding(SocialBindType type, string socialId);
        void CreateUserWithSocialBinding(string iid, SocialBindType type, string socialId, string socialAuth);
        void BindSocialId(int uid, SocialBindType type, string socialId, string socialAuth);
        void BindDevice(string iid, int uid, SocialBindType type, string socialId, string socialAuth);
    }

    public interface ISocialBinding : IInterfacedActor
    {
        /// <summary>
        /// Only this awaited form yields data: a Tuple of an int and a string for the given bind
        /// type and social id.
        /// </summary>
        Task<Tuple<int, string>> CheckSocialBinding(SocialBindType type, string socialId);
        Task CreateUserWithSocialBinding(string iid, SocialBindType type, string socialId, string socialAuth);
        Task BindSocialId(int uid, SocialBindType type, string socialId, string socialAuth);
        Task BindDevice(string iid, int uid, SocialBindType type, string socialId, string socialAuth);
    }
}
