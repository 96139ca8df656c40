/*
 * Locates library manager objects in the primary project's object store and finds which of them
 * references a given library project. FindLibMan tries candidates in a fixed order: the lib man
 * under the active application, then the first top-level lib man, then every top-level lib man. It
 * returns the first one whose libraries include a file reference whose relative path equals the
 * project's path. Every lookup goes through APEnvironment's object manager with the primary
 * project's handle. A missing match is reported as Guid.Empty, or as null for the project lookup.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System;
    using System.Collections.Generic;
    using PELTELOR.ElreVia.Core;

    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.LibManObject;
    using PELTELOR.ElreVia.Engine;

    internal abstract class LibManHelper
    {
        /// <summary>
        /// Returns the IProject-Object of a library, whith the specified library-id
        /// </summary>
        /// <param name="stLibraryId">The library-id, compared case-insensitively with the project id.</param>
        internal static IProject GetProjectByLibraryId(string stLibraryId)
        {
            // Find the project comparing the library id with the project id
            foreach (IProject project in APEnvironment.Engine.Projects.Projects)
            {
                // Returns the first match in the engine's project order, and null when no project
                // id matches.
                int compResult = string.Compare(project.Id, stLibraryId, StringComparison.OrdinalIgnoreCase);
                if (0 == compResult)
                {
                    return project;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches all library administrators in the APEnvironment project for the required
        /// library.
        /// </summary>
        /// <param name="proj">Project-Interface</param>
        /// <param name="bRecursiv">search also</param>
        internal static Guid FindLibMan(IProject proj, bool bRecursiv)
        {
            #region general project
            // The search always runs in the primary project and its active application, whatever
            // project is passed in. proj only supplies the path to look for.
            IProject primProject = APEnvironment.Engine.Projects.PrimaryProject;
            int nProjHandle = primProject.Handle;
            Guid guidApp = primProject.ActiveApplication;
            #endregion

            #region application
            // Empty means the application object is missing or has no lib man child, so the pool
            // is tried next.
            Guid guidLibMan = GetApplicationLibMan(nProjHandle, guidApp);
            if (Guid.Empty != guidLibMan
                && ContainsLibrary(nProjHandle, guidLibMan, proj, bRecursiv))
            {
                return guidLibMan;
            }
            #endregion

            #region pool
            guidLibMan = GetPoolLibMan(nProjHandle);
            if (Guid.Empty != guidLibMan
                && ContainsLibrary(nProjHandle, guidLibMan, proj, bRecursiv))
            {
                return guidLibMan;
            }
            #endregion

            // Covers every top-level lib man, including the one GetPoolLibMan already picked.
            Guid[] guids = GetProjectLibMans(nProjHandle);
            foreach (Guid guidLib in guids)
            {
                if (ContainsLibrary(nProjHandle, guidLib, proj, bRecursiv))
                {
                    return guidLib;
                }
            }

            return Guid.Empty;
        }

        internal static Guid GetApplicationLibMan(int nProjectHandle, Guid guidApp)
        {
            // The existence check runs first, so an unknown application guid returns Empty without
            // reading any stub.
            if (! APEnvironment.ObjectMgr.ExistsObject(nProjectHandle, guidApp))
            {
                return Guid.Empty;
            }
            
            IMetaObjectStub subObjStub;
            // Only direct children of the application are inspected, and the first whose object
            // type implements ILibManObject wins.
            foreach (Guid guid in APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidApp)
                .SubObjectGuids)
            {
                subObjStub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                if (typeof(ILibManObject).IsAssignableFrom(subObjStub.ObjectType))
                {
                    return guid;
                }
            }

            return Guid.Empty;
        }
        
        internal static Guid[] GetProjectLibMans(int nProjectHandle)
        {
            System.Collections.Generic.List<Guid> lstGuids = new List<Guid>();
            IMetaObjectStub stub;
            foreach (Guid guid in APEnvironment.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                stub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                // A lib man counts as project-level only when its stub has no parent object, so
                // lib mans placed under an application are left out.
                if (typeof(ILibManObject).IsAssignableFrom(stub.ObjectType)
                    && Guid.Empty == stub.ParentObjectGuid)
                {
                    lstGuids.Add(guid);
                }
            }
            return lstGuids.ToArray();
        }

        internal static Guid GetPoolLibMan(int nProjectHandle)
        {
            // Uses the same filter as GetProjectLibMans but stops at the first match.
            IMetaObjectStub stub;
            foreach (Guid guid in APEnvironment.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                stub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                if (typeof(ILibManObject).IsAssignableFrom(stub.ObjectType)
                    && Guid.Empty == stub.ParentObjectGuid)
                {
                    return guid;
                }
            }
            return Guid.Empty;
        }

        internal static bool ContainsLibrary(int nProjectHandle, Guid guidLibMan, IProject proj, bool bRecursiv)
        {
            // Returns false when the object cannot be read or is not a lib man. bRecursiv is
            // passed straight to GetAllLibraries.
            IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, guidLibMan);
            if (null != metaObject)
            {
                ILibManObject libMan = metaObject.Object as ILibManObject;
                if (null != libMan)
                {
                    foreach (ILibManItem item in libMan.GetAllLibraries(bRecursiv))
                    {
                        // Items without a file reference are skipped. The path test uses string
                        // equality, so it is ordinal and case-sensitive, unlike the id comparison
                        // in GetProjectByLibraryId.
                        if (null != item.FileReference
                            && item.FileReference.RelativePath == proj.Path)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
