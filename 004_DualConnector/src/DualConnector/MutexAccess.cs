/*
 * Coordinates processes through a named system-wide mutex and repairs its access rules so the
 * current user can wait on it. SynchronizeAccess must run first: it opens the mutex by name,
 * creates it with an access list if it is missing, or rewrites that list if opening it was
 * refused. It leaves two flags, doesNotExist and unauthorized, that checkError, getExist and
 * getAuthorized read back. WaitMutex and ReleaseMutex then act on the handle that
 * SynchronizeAccess stored in mut.
 */
using System;
using System.IO;
using System.Threading;
using System.Security.AccessControl;
using DualConnector.Helpers;

namespace DualConnector
{
    class MutexAccess
    {
        /// <summary>
        /// True only when SynchronizeAccess created the mutex; creation passes initiallyOwned true,
        /// so the calling thread then already owns it and must release it.
        /// </summary>
        bool mutexWasCreated = false;
        /// <summary>
        /// doesNotExist and unauthorized hold the outcome of the last SynchronizeAccess call and
        /// are reset at its start.
        /// </summary>
        bool doesNotExist = false;
        bool unauthorized = false;
        Mutex mut;
        private static string mutexName = @"Global\{5BBC27F0-59A5-48EB-B9EC-0BB51341AEED}";

        /// <summary>
        /// A zero num returns the base name; otherwise str overwrites the tail of the name, so for
        /// str "12" the last three characters (two digits plus the brace) become "12}"; a str
        /// longer than the name makes Substring throw.
        /// </summary>
        private static string getMutexName(int num, string str)
        {
            if (num == 0)
                return mutexName;
            else
            {
                return (mutexName.Substring(0, mutexName.Length - (str.Length+1)) + str + "}");
            }
        }

        /// <summary>
        /// number and strNumber are passed to getMutexName on every open or create, so one instance
        /// always targets the same name.
        /// </summary>
        private int number = 0;
        private string strNumber = "";
        public MutexAccess(int number, string strNumber)
        {
            this.number = number;
            this.strNumber = strNumber;
        }

        /// <summary>
        /// Blocks until this thread owns the mutex; mut is null until SynchronizeAccess has stored
        /// a handle, and the call then throws.
        /// </summary>
        public bool WaitMutex()
        {
            return mut.WaitOne();
        }

        public void ReleaseMutex()
        {
            // Only the owning thread may release, whether it gained ownership here through
            // WaitMutex or through creation in SynchronizeAccess.
            mut.ReleaseMutex();
        }
        
        public void SynchronizeAccess()
        {
            this.mutexWasCreated = false;
            this.doesNotExist = false;
            this.unauthorized = false;
            try
            {
                // The single-argument OpenExisting asks for the default rights, which the deny
                // rule set at creation refuses for this user.
                this.mut = Mutex.OpenExisting(getMutexName(number, strNumber));
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                LogHelper.GetTrace.TraceWarning("Mutex does not exist.");
                this.doesNotExist = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogHelper.GetTrace.TraceWarning("Unauthorized access: {0}", ex.Message);
                this.unauthorized = true;
            }
            // The loop runs at most twice: only the unauthorized branch that finds the mutex gone
            // switches to creation and goes round again.
            while (true)
            {
                if (doesNotExist)
                {
                    string pattern = Environment.UserDomainName + "\\" + Environment.UserName;
                    MutexSecurity mutexSec = new MutexSecurity();

                    // Denying this user Synchronize and Modify while allowing ChangePermissions
                    // and ReadPermissions makes a later plain open by this user fail, sending it
                    // through the permission-change branch below.
                    MutexAccessRule denyRule = new MutexAccessRule(pattern, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Deny);
                    mutexSec.AddAccessRule(denyRule);

                    MutexAccessRule allowRule = new MutexAccessRule(pattern, MutexRights.ChangePermissions | MutexRights.ReadPermissions, AccessControlType.Allow);
                    mutexSec.AddAccessRule(allowRule);

                    // If another process created the name first, mutexWasCreated is false, mut
                    // refers to that mutex without ownership and doesNotExist stays true, so
                    // checkError reports failure.
                    this.mut = new Mutex(true, getMutexName(number, strNumber), out this.mutexWasCreated, mutexSec);
                    if (mutexWasCreated)
                    {
                        this.doesNotExist = false;
                        LogHelper.GetTrace.TraceWarning("Created the mutex.");

                    }
                    else
                    {
                        LogHelper.GetTrace.TraceWarning("Unable to create the mutex.");

                    }
                    break;
                }
                else
                {
                    if (unauthorized)
                    {
                        
                        try
                        {

                            // Opens with only the rights the access list grants, swaps the deny
                            // rule for an allow rule on Synchronize and Modify, then reopens with
                            // default rights so mut can be waited on.
                            this.mut = Mutex.OpenExisting(getMutexName(number, strNumber),
                                MutexRights.ChangePermissions | MutexRights.ReadPermissions);

                            MutexSecurity mutexSec = this.mut.GetAccessControl();

                            string pattern = Environment.UserDomainName + "\\" + Environment.UserName;
                            MutexAccessRule rule = new MutexAccessRule(pattern, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Deny);
                            mutexSec.RemoveAccessRule(rule);

                            rule = new MutexAccessRule(pattern, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow);
                            mutexSec.AddAccessRule(rule);

                            this.mut.SetAccessControl(mutexSec);
                            LogHelper.GetTrace.TraceWarning("Updated mutex security.");

                            this.mut = Mutex.OpenExisting(getMutexName(number, strNumber));
                            this.unauthorized = false;
                            break;
                        }
                        catch (WaitHandleCannotBeOpenedException)
                        {
                            LogHelper.GetTrace.TraceWarning("Mutex does not exist.");
                            // The mutex vanished between attempts, so flipping the flags makes the
                            // next pass create it.
                            this.doesNotExist = true;
                            this.unauthorized = false;
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            LogHelper.GetTrace.TraceWarning("Unable to change permissions: {0}", ex.Message);
                            // unauthorized stays true, so checkError and getAuthorized report the
                            // failure.
                            break;
                        }
                    }
                    else
                    {
                        // The first open succeeded, so mut is usable and both flags are false.
                        break;
                    }

                }
            }
        }

        public bool checkError()
        {
            return doesNotExist || unauthorized;
        }

        public bool getAuthorized()
        {
            return !unauthorized;
        }

        public bool getExist()
        {
            return !doesNotExist;
        }
    }
}
