/*
 * Contract for the master database context: the database file name, the domain and user tables,
 * and saving pending changes.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Nfield.Capi.Client.Core.MasterDatabase.Models;

namespace Nfield.Capi.Client.Core.MasterDatabase
{
    public interface IMasterDatabaseContext : IDisposable
    {
        string Filename { get; set; }

        DbSet<Domain> Domains { get; set; }

        DbSet<User> Users { get; set; }

        int SaveChanges();
    }
}
