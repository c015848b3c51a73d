/*
 * Disposable contract with a parameterless Check and two boolean ReSend overloads: one takes
 * participants plus a meeting, the other an integer id.
 */
using Models;
using Newtonsoft.Json;
using Portals.Models.TypeForm;
using RestSharp;
using System;
using System.Collections.Generic;
using DAL;

namespace Portals.Models
{
    public interface IManageTypeForm : IDisposable
    {
        void Check();

        bool ReSend(IEnumerable<MeetingUser> Particpants, Meeting meetingObject, bool isIndividual);
        bool ReSend(int id, bool isIndividual);

    }
}
