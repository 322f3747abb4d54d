/*
 * Exposes the cloud drive's virtual file tree over gRPC, turning each request path into a tree
 * item and each result into a protobuf message. Almost every call first resolves a path from the
 * shared root in CloudDriveManager.cloudAPIList through GetFileTreeItemByPath, then acts on the
 * item it gets. Items are sent back through GetCloudDriveFileFromFileTreeItem, which also builds
 * download, preview and playlist links from the calling request's scheme and host. Most file
 * operations turn exceptions into a failed FileOperationResult or WriteFileResult instead of
 * failing the call. Callers get a JWT from GetToken and must send it on every method not marked
 * AllowAnonymous.
 */
using CloudDriveSrv.Protos;
using Grpc.Core;
using Google.Protobuf;
using System.IO;
using MetadataExtractor;
using Zenbevan.CloudAPI.Data;
using SharedRazorComponents;
using Google.Protobuf.WellKnownTypes;
using Grpc.AspNetCore.Server;
using Microsoft.AspNetCore.Http;
using System.Diagnostics;
using System.Reflection;
using System;
using Zenbevan.CloudAPI;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using Microsoft.AspNetCore.Authorization;
using SpaceInfo = CloudDriveSrv.Protos.SpaceInfo;
using FileDetailProperties = CloudDriveSrv.Protos.FileDetailProperties;

namespace CloudDriveService.Services
{
    /// <summary>
    /// Every method needs an authorized caller except GetToken, Login and Register, which carry
    /// AllowAnonymous.
    /// </summary>
    [Authorize]
    public class CloudDriveFileService: CloudDriveFileSrv.CloudDriveFileSrvBase
    {
        /// <summary>
        /// These four strings cache the text GetRuntimeInfo builds; they belong to this instance,
        /// so they are reused only while it lives.
        /// </summary>
        private string productVersion = null;
        private string cloudAPIVersion = null;
        private string osInfo = null;
        private string runtimeVersion = null;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Its token is passed to the tree operations that take one: listing, search, move, detail
        /// properties, space info and original path. Nothing in this class calls Cancel on it.
        /// </summary>
        public CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public CloudDriveFileService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Checks the name and password against the values held by cloudAPIList and, if both match,
        /// returns a signed JWT valid for three hours.
        /// </summary>
        [AllowAnonymous]
        public override async Task<JWTToken?> GetToken(GetTokenRequest request, ServerCallContext context)
        {
            // Either value differing gives a failed reply with no token; no exception is thrown.
            if(request.UserName != CloudDriveManager.cloudAPIList.UserName || request.Password != CloudDriveManager.cloudAPIList.Password)
            {
                return await Task.FromResult(new JWTToken() { Success = false, ErrorMessage = "Invalid username or password" });
            }

            // Every token carries the same fixed name and role; only the Jti claim is a new GUID
            // each time, so two tokens issued in the same second still differ.
            var authClaims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, "jwtuser"),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()),
                new Claim(ClaimTypes.Role, "User")
            };

            // The HMAC key is the UTF-8 bytes of the JWT:Secret setting, and issuer and audience
            // come from the same configuration section, so whatever validates incoming tokens must
            // read the same values.
            var authSigningKey = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(_configuration["JWT:Secret"]));

            var token = new JwtSecurityToken(
                issuer: _configuration["JWT:ValidIssuer"],
                audience: _configuration["JWT:ValidAudience"],
                expires: DateTime.Now.AddHours(3),
                claims: authClaims,
                signingCredentials: new SigningCredentials(authSigningKey, SecurityAlgorithms.HmacSha256)
                );

            // ValidTo is read back from the token as UTC, so the expiry Timestamp sent to the
            // client matches the exp claim.
            return await Task.FromResult(new JWTToken()
            {
                Success = true,
                ErrorMessage = "",

                Token = new JwtSecurityTokenHandler().WriteToken(token),
                Expiration = ConvertToTimeStamp(token.ValidTo)
            });
        }

        /// <summary>
        /// Streams the children of a directory in messages of at most 1000 entries each.
        /// </summary>
        public override async Task GetSubFiles(ListSubFileRequest request, IServerStreamWriter<SubFilesReply> responseStream, ServerCallContext context)
        {
            SubFilesReply reply = new SubFilesReply();

            // A path that is not found or names a file ends the call without writing any message.
            FileTreeItem? parent = await GetFileTreeItemByPath(request.Path);

            if (parent == null || !parent.IsDirectory)
            {
                return;
            }
            // ForceRefresh is passed on to the tree item, which decides whether to reload from the
            // cloud or use what it already holds.
            List<FileTreeItem> files = await parent.GetSubFiles(cancellationTokenSource.Token, request.ForceRefresh);
            foreach (FileTreeItem file in files)
            {
                reply.SubFiles.Add(GetCloudDriveFileFromFileTreeItem(file, context));
                // A full batch is written and the list cleared so no message grows past 1000
                // entries; for 2500 children the messages hold 1000, 1000 and 500.
                if (reply.SubFiles.Count >= 1000)
                {
                    await responseStream.WriteAsync(reply);
                    reply.SubFiles.Clear();
                }
            }
            // This last write always happens, even when empty: 2000 children give 1000, 1000 and
            // an empty message, and an empty directory gives one empty message.
            await responseStream.WriteAsync(reply);
        }

        /// <summary>
        /// Streams search results under a cloud directory, batched exactly as GetSubFiles does.
        /// </summary>
        public override async Task GetSearchResults(SearchRequest request, IServerStreamWriter<SubFilesReply> responseStream, ServerCallContext context)
        {
            SubFilesReply reply = new SubFilesReply();
            FileTreeItem? foundParent = await GetFileTreeItemByPath(request.Path);
            // Only a CloudDirectory (or a subtype) has a CloudAPI to search through, so any other
            // item ends the call with no message.
            if (foundParent == null || !foundParent.IsDirectory || !foundParent.GetType().IsAssignableTo(typeof(CloudDirectory)))
            {
                return;
            }
            CloudDirectory parent = (CloudDirectory)foundParent;
            // A cloud service with search turned off also ends the call with no message.
            if (!parent.CloudAPI.SearchEnabled)
            {
                return;
            }
            List<FileTreeItem> files = await parent.GetSearchResult(request.SearchFor, cancellationTokenSource.Token, request.ForceRefresh);
            foreach (FileTreeItem file in files)
            {
                reply.SubFiles.Add(GetCloudDriveFileFromFileTreeItem(file, context));
                if (reply.SubFiles.Count >= 1000)
                {
                    await responseStream.WriteAsync(reply);
                    reply.SubFiles.Clear();
                }
            }
            await responseStream.WriteAsync(reply);
        }

        /// <summary>
        /// Looks a path up under a parent folder and returns the item found, or null when either
        /// lookup fails.
        /// </summary>
        public override async Task<CloudDriveFile> FindFileByPath(FindFileByPathRequest request, ServerCallContext context)
        {
            // An empty or missing ParentPath means the tree root "/".
            string parentPath = string.IsNullOrEmpty(request.ParentPath) ? "/" : request.ParentPath;
            FileTreeItem? parent = await GetFileTreeItemByPath(parentPath);
            if (parent == null)
            {
                return null;
            }
            // The search under the parent is done by the parent's own FindFileByPath; a null
            // result passes through the converter as null.
            FileTreeItem? sf = await parent.FindFileByPath(request.Path);

            return GetCloudDriveFileFromFileTreeItem(sf, context);
            
        }

        /// <summary>
        /// Creates a sub-folder and returns both the new folder and a success flag with its error
        /// text.
        /// </summary>
        public override async Task<CreateFolderResult> CreateFolder(CreateFolderRequest request, ServerCallContext context)
        {
            // Both the parent path and the folder name must be non-empty before any lookup is
            // done.
            if (string.IsNullOrEmpty(request.ParentPath) || string.IsNullOrEmpty(request.FolderName))
            {
                return new CreateFolderResult { FolderCreated = null, Result = new FileOperationResult { Success = false, ErrorMessage = "Invalid Parameter" } };
            }
            FileTreeItem? parent = await GetFileTreeItemByPath(request.ParentPath);
            if (parent == null)
            {
                return new CreateFolderResult { FolderCreated = null, Result = new FileOperationResult { Success = false, ErrorMessage = "Parent not found" } };
            }
            string errMessage = "";
            CloudDriveFile? cf = null;
            try
            {
                // A null return from the tree is not an exception; it leaves cf null and sets the
                // message "Create failed".
                FileTreeItem? fileCreated = await parent.CreateFolder(request.FolderName);
                cf = GetCloudDriveFileFromFileTreeItem(fileCreated, context);
                if (fileCreated == null)
                    errMessage = "Create failed";
            }
            catch (Exception ex)
            {
                errMessage = ex.Message;
            }
            // Success is set by whether a converted folder exists, so an exception or a null
            // creation both report false.
            return new CreateFolderResult { FolderCreated = cf, Result = new FileOperationResult { Success = cf != null, ErrorMessage = errMessage } };
        }

        /// <summary>
        /// Moves one or more items into a destination folder in one MoveToMe call.
        /// </summary>
        public override async Task<FileOperationResult> MoveFile(MoveFileRequest request, ServerCallContext context)
        {
            if (string.IsNullOrEmpty(request.DestPath) || request.TheFilePaths == null)
            {
                return new FileOperationResult { Success = false, ErrorMessage = "Invalid Parameter" };
            }
            // The result starts as a failure and is only set to success once the destination is
            // known to be a folder.
            FileOperationResult result = new FileOperationResult { Success = false, ErrorMessage = "Unknown error" };
            FileTreeItem? parent = await GetFileTreeItemByPath(request.DestPath);

            if (parent == null || !parent.IsDirectory)
            {
                result.ErrorMessage = "Dest folder not found or not a folder";
            }
            else
            {
                // Success is set before the move is tried; only an exception thrown by a lookup or
                // by MoveToMe turns it back to false.
                result.Success = true;
                List<FileTreeItem?> froms = new List<FileTreeItem?>();
                try
                {
                    // A path that does not resolve is still added, as null, so froms has one entry
                    // per requested path in request order.
                    foreach(string path in request.TheFilePaths)
                    {
                        FileTreeItem? file = await GetFileTreeItemByPath(path);
                        froms.Add(file);
                    }
                    await parent.MoveToMe(froms, cancellationTokenSource.Token);
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.ErrorMessage = ex.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// Queues a list of URLs as offline downloads into the target folder.
        /// </summary>
        public override async Task<FileOperationResult> AddOfflineFiles(AddOfflineFileRequest request, ServerCallContext context)
        {
            FileTreeItem? parent = await GetFileTreeItemByPath(request.ToFolder);
            if (parent == null)
            {
                return new FileOperationResult { Success = false, ErrorMessage = "ToFolder not exist" };
            }
            try
            {
                // The parent is cast straight to CloudDirectory; an item of any other type throws
                // InvalidCastException, which the catch returns as the error text.
                await((CloudDirectory)parent).AddOfflineFilesToMe(request.Urls.ToList());
                return new FileOperationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new FileOperationResult { Success = false, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// Renames one item and reports whether the tree's Rename call succeeded.
        /// </summary>
        public override async Task<FileOperationResult> RenameFile(RenameFileRequest request, ServerCallContext context)
        {
            if (string.IsNullOrEmpty(request.TheFilePath) || string.IsNullOrEmpty(request.NewName))
            {
                return new FileOperationResult { Success = false, ErrorMessage = "Invalid parameter" };
            }
            FileOperationResult result = new FileOperationResult { Success = false, ErrorMessage = "" };
            FileTreeItem? file = await GetFileTreeItemByPath(request.TheFilePath);

            if (file == null)
            {
                result.ErrorMessage = "File not found";
            }
            else
            {
                try
                {
                    // A false from Rename leaves the error text empty; only an exception fills it
                    // in.
                    result.Success = await file.Rename(request.NewName);
                }
                catch (Exception ex)
                {
                    result.ErrorMessage = ex.Message;
                }
            }
            return result;
        }
        /// <summary>
        /// Deletes a single item; a false from Delete gives the fixed message "Delete file failed".
        /// </summary>
        public override async Task<FileOperationResult> DeleteFile(FileRequest request, ServerCallContext context)
        {
            FileTreeItem? file = await GetFileTreeItemByPath(request.Path);
            if (file == null)
            {
                return new FileOperationResult { Success = false, ErrorMessage = "File not found" };
            }

            try
            {
                // Delete can fail by returning false or by throwing; both end in Success false.
                bool r = await file.Delete();
                return new FileOperationResult
                {
                    Success = r,
                    ErrorMessage = r ? "" : "Delete file failed"
                };
            }
            catch(Exception ex)
            {
                return new FileOperationResult
                {
                    Success =false,
                    ErrorMessage = ex.Message
                };
            }
        }
        /// <summary>
        /// Deletes a set of items in one call made on the parent of the first item.
        /// </summary>
        public override async Task<FileOperationResult> DeleteFiles(MultiFileRequest request, ServerCallContext context)
        {
            List<FileTreeItem?> toDelete = new List<FileTreeItem?>();
            try
            {
                // Unresolved paths are added as null, just as in MoveFile.
                foreach (string path in request.Path)
                {
                    FileTreeItem? file = await GetFileTreeItemByPath(path);
                    toDelete.Add(file);
                }

                // Every item is handed to the first item's Parent; an empty Path list makes
                // toDelete[0] throw, and that exception is returned by the catch.
                if ((await toDelete[0].Parent.DeleteFiles(toDelete, true)))
                {
                    return new FileOperationResult
                    {
                        Success = true,
                        ErrorMessage = ""
                    };
                }
                // A false from DeleteFiles is thrown so that it leaves through the same catch as
                // other errors.
                throw new Exception("Delete failed");
                
            }
            catch (Exception ex)
            {
                return new FileOperationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }
        /// <summary>
        /// Creates an empty file under the folder named by request.Parent.FullPathName.
        /// </summary>
        public override async Task<CreateFileResult?> CreateFile(CreateFileRequest request, ServerCallContext context)
        {
            try
            {
                FileTreeItem?  parent = await GetFileTreeItemByPath(request.Parent.FullPathName);
                // A parent that is not found is null here, so calling CreateFile on it throws and
                // the catch returns that message as a failure.
                FileTreeItem? file = await parent.CreateFile(request.FileName, true, -1);
                return new CreateFileResult
                {
                    FileCreated = GetCloudDriveFileFromFileTreeItem(file, context),
                    Result = new FileOperationResult { Success = true, ErrorMessage = "" },
                };
            }
            catch(Exception ex)
            {
                return new CreateFileResult
                {
                    FileCreated = null,
                    Result = new FileOperationResult { Success = false, ErrorMessage = ex.Message },
                };
            }
        }
        /// <summary>
        /// Closes an open file; a missing file is thrown and then caught, giving the message "File
        /// not found".
        /// </summary>
        public override async Task<FileOperationResult?> CloseFile(FileRequest request, ServerCallContext context)
        {
            try {
                FileTreeItem? file = await GetFileTreeItemByPath(request.Path);
                if (file == null)
                {
                    throw new Exception("File not found");
                }
                // CloseFile is run synchronously and its result is not checked, so success means
                // only that no exception was thrown.
                file.CloseFile();
                return new FileOperationResult
                {
                    Success = true,
                    ErrorMessage = ""
                };
            }
            catch (Exception ex)
            {
                return new FileOperationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }
        /// <summary>
        /// Writes one buffer to a file, optionally creating it first and closing it afterwards.
        /// </summary>
        public override async Task<WriteFileResult?> WriteToFile(WriteFileRequest request, ServerCallContext context)
        {
            try
            {
                // -1 is the open-file context passed to both CreateFile and WriteFile; this method
                // never changes it.
                int fileOpenContext = -1;
                FileTreeItem file = await GetFileTreeItemByPath(request.Path);
                if (file == null && request.CreateFile)
                {
                    // create new file
                    string parentPath = Path.GetDirectoryName(request.Path).Replace('\\','/');
                    // The parent is looked up from the root using the request path's directory
                    // part, with backslashes turned to slashes. For "/a/b/c.txt" that gives "/a/b"
                    // and the new file's name "c.txt". A root path such as "/" has no directory
                    // part, so Replace throws and the catch returns that failure.
                    FileTreeItem? parent = await CloudDriveManager.cloudAPIList.Root.FindFileByPath(parentPath);
                    if (parent != null)
                        file = await parent.CreateFile(Path.GetFileName(request.Path), true, fileOpenContext);
                }

                if (file == null)
                {
                    return new WriteFileResult
                    {
                        TheFile = null,
                        BytesWritten = 0,
                        Success = false,
                        ErrorMessage = "File not found"
                    };
                }
                // The whole Buffer is copied to a byte array, while StartPos and Length are passed
                // as given for WriteFile to use.
                int written = file.WriteFile(request.Buffer.ToByteArray(), request.StartPos, request.Length, fileOpenContext);
                // A negative count is how WriteFile reports failure; zero still counts as success.
                if(written < 0)
                {
                    return new WriteFileResult
                    {
                        TheFile = null,
                        BytesWritten = 0,
                        Success = false,
                        ErrorMessage = "Write file failed"
                    };
                }
                // The file is closed only after a successful write and only when the request asks
                // for it.
                if(request.CloseFile)
                {
                    file.CloseFile();
                }
                return new WriteFileResult
                {
                    TheFile = GetCloudDriveFileFromFileTreeItem(file, context),
                    BytesWritten = written,
                    Success = true,
                    ErrorMessage = ""
                };
            }
            catch (Exception ex)
            {
                return new WriteFileResult
                {
                    TheFile = null,
                    BytesWritten = 0,
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }
        /// <summary>
        /// Writes a client stream of buffers to one file and returns the total bytes written once
        /// the stream ends or a message asks to close.
        /// </summary>
        public override async Task<WriteFileResult?> WriteToFileStream(IAsyncStreamReader<WriteFileRequest> requestStream, ServerCallContext context)
        {
            long bytesWritten = 0;
            FileTreeItem? file = null;
            try
            {
                int fileOpenContext = -1;
                // CancellationToken.None is passed, so only the end of the client stream or a
                // break stops this loop.
                while(await requestStream.MoveNext(CancellationToken.None))
                {
                    // The target is resolved from the first message only; Path and CreateFile in
                    // later messages are ignored.
                    if (file == null)
                    {
                        file = await GetFileTreeItemByPath(requestStream.Current.Path);
                        if (file == null && requestStream.Current.CreateFile)
                        {
                            // create new file
                            string parentPath = Path.GetDirectoryName(requestStream.Current.Path).Replace('\\', '/');
                            FileTreeItem? parent = await CloudDriveManager.cloudAPIList.Root.FindFileByPath(parentPath);
                            if (parent != null)
                                file = await parent.CreateFile(Path.GetFileName(requestStream.Current.Path), true, fileOpenContext);
                        }
                    }
                    if (file == null)
                    {
                        throw new Exception("Create or find file error");
                    }
                    // Each message carries its own StartPos and Length, so chunks may arrive in
                    // any order as long as each offset is right.
                    int written = file.WriteFile(requestStream.Current.Buffer.ToByteArray(), requestStream.Current.StartPos, requestStream.Current.Length, fileOpenContext);

                    if (written < 0)
                    {
                        throw new Exception("Write file failed");
                    }
                    // The sum is kept in a long so a stream of many chunks can pass what a single
                    // int write count can hold.
                    bytesWritten += written;
                    // A message with CloseFile set closes the file and ends the loop, even if the
                    // client still has messages queued.
                    if (requestStream.Current.CloseFile)
                    {
                        file.CloseFile();
                        break;
                    }
                }
                
                return new WriteFileResult
                {
                    TheFile = GetCloudDriveFileFromFileTreeItem(file, context),
                    BytesWritten = bytesWritten,
                    Success = true,
                    ErrorMessage = ""
                };
            }
            catch(Exception ex)
            {
                // On error the reply still gives the bytes already written and the file, which is
                // null if the failure came before it was found or created.
                return new WriteFileResult
                {
                    TheFile = GetCloudDriveFileFromFileTreeItem(file, context),
                    BytesWritten = bytesWritten,
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }
        /// <summary>
        /// Mounts an archive file into the tree through cloudAPIList and returns the mounted item;
        /// an unknown path gives null.
        /// </summary>
        public override async Task<CloudDriveFile> MountArchiveToCurrent(FileRequest request, ServerCallContext context)
        {
            FileTreeItem? file = await GetFileTreeItemByPath(request.Path);
            if (file == null)
            {
                return null;
            }
            FileTreeItem mounted = await CloudDriveManager.cloudAPIList.MountArchiveToCurrent(file, null);
            return GetCloudDriveFileFromFileTreeItem(mounted, context);
        }
        /// <summary>
        /// Unmounts the archive at a path and returns the string result from cloudAPIList as it
        /// stands.
        /// </summary>
        public override async Task<UnmountArchiveResult> UnmountArchive(FileRequest request, ServerCallContext context)
        {
            FileTreeItem? file = await GetFileTreeItemByPath(request.Path);
            if (file == null)
            {
                return null;
            }
            string result = await CloudDriveManager.cloudAPIList.UnmountArchive(file);

            return new UnmountArchiveResult { Result = result };
        }

        /// <summary>
        /// Returns cloud-side detail properties for an item, or null when the path is empty, not
        /// found, or the item has none.
        /// </summary>
        public override async Task<FileDetailProperties> GetFileDetailProperties(FileRequest request, ServerCallContext context)
        {
            if (string.IsNullOrEmpty(request.Path))
            {
                return null;
            }
            var file = await GetFileTreeItemByPath(request.Path);
            if (file == null || !file.HasDetailProperties)
            {
                return null;
            }
            // The tree's own properties type is copied field by field into the protobuf type of
            // the same name.
            Zenbevan.CloudAPI.Data.FileDetailProperties properties = await file.GetFileDetailProperties(cancellationTokenSource.Token);
            
            return new FileDetailProperties 
            { 
                IsFaved = properties.IsFaved,
                IsShared = properties.IsShared,
                OriginalPath = properties.OriginalPath, 
                TotalFileCount = properties.TotalFileCount, 
                TotalFolderCount = properties.TotalFolderCount,
                TotalSize = properties.TotalSize
            };
        }
        /// <summary>
        /// Returns total, used and free space for the cloud service holding the given item.
        /// </summary>
        public override async Task<SpaceInfo> GetSpaceInfo(FileRequest request, ServerCallContext context)
        {
            // Every early return sends this empty object, so a failure looks to the client like
            // all three sizes at zero.
            SpaceInfo result = new SpaceInfo { };

            if(string.IsNullOrEmpty(request.Path))
            {
                return result;
            }
            FileTreeItem? file = await GetFileTreeItemByPath(request.Path);
            // Only a CloudItem has a CloudAPI to ask for space, so local or virtual items get the
            // empty result.
            if (file == null || !file.GetType().IsAssignableTo(typeof(CloudItem)))
            {
                return result;
            }
            DiskSpaceInfo? info = await((CloudItem)file).CloudAPI.GetSpaceInfo(cancellationTokenSource.Token);
            if(info == null)
            {
                return result;
            }
            result.TotalSpace = info.total_size;
            result.UsedSpace = info.used_size;
            result.FreeSpace = info.free_size;
            return result;
        }

        /// <summary>
        /// Reads image metadata from a file and returns the chosen tags as a name-to-description
        /// map.
        /// </summary>
        public override async Task<FileMetaData?> GetMetaData(FileRequest request, ServerCallContext context)
        {
            if (string.IsNullOrEmpty(request.Path))
            {
                return null;
            }
            FileTreeItem? file = await GetFileTreeItemByPath(request.Path);
            if(file == null || file.IsDirectory)
            {
                return null;
            }

            FileMetaData result = new FileMetaData { };
            // The file is read through the stream from OpenFileStream(-1, false), which is
            // disposed when reading ends; exceptions from opening or parsing are not caught here.
            using(Stream stream = file.OpenFileStream(-1, false))
            {
                var directories = ImageMetadataReader.ReadMetadata(stream);
                if (directories != null)
                {
                    foreach (var directory in directories)
                    {
                        foreach (var tag in directory.Tags)
                        {
                            // Only tags named in MimeTypeMap.MetaDataTags with a non-empty
                            // description are kept; if two metadata directories hold a tag of the
                            // same name, the later one overwrites the earlier.
                            if (SharedRazorComponents.MimeTypeMap.MetaDataTags.Contains(tag.Name) && !String.IsNullOrEmpty(tag.Description))
                            {
                                result.Metadata[tag.Name] = tag.Description;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Asks an item for its original path and wraps it in a StringResult; an empty or unknown
        /// path gives null.
        /// </summary>
        public override async Task<StringResult?> GetOriginalPath(FileRequest request, ServerCallContext context)
        {
            if (string.IsNullOrEmpty(request.Path))
            {
                return null;
            }
            FileTreeItem? file = await GetFileTreeItemByPath(request.Path);

            if (file == null)
            {
                return null;
            }
            string path = await file.GetOriginalPath(cancellationTokenSource.Token);
            return new StringResult { Result = path };
        }

        /// <summary>
        /// Reports login state and user name, or null while cloudAPIList is not yet set.
        /// </summary>
        public override async Task<CloudDriveSystemInfo?> GetSystemInfo(Empty request, ServerCallContext context)
        {
            if(CloudDriveManager.cloudAPIList == null)
            {
                return null;
            }
            return await Task.FromResult(new CloudDriveSystemInfo
            {
                IsLogin = CloudDriveManager.IsLogin,
                UserName = CloudDriveManager.cloudAPIList.UserName
            });
        }

        /// <summary>
        /// Passes the password change to cloudAPIList and copies its flag and message into a
        /// FileOperationResult.
        /// </summary>
        public override async Task<FileOperationResult?> ChangePassword(ChangePasswordRequest request, ServerCallContext context)
        {
            if(CloudDriveManager.cloudAPIList == null)
            {
                return new FileOperationResult { Success = false, ErrorMessage = "System initializing" };
            }
            CloudFSServiceChangePasswordResult r = await CloudDriveManager.cloudAPIList.ChangePassword(request.OldPassword, request.NewPassword);
            return new FileOperationResult
            {
                Success = r.sucess,
                ErrorMessage = r.errMsg
            };
        }



        /// <summary>
        /// Anonymous so a caller can log in to the cloud service before it has a token; the error
        /// text comes from errMsg.error_description.
        /// </summary>
        [AllowAnonymous]
        public override async Task<FileOperationResult?> Login(UserLoginRequest request, ServerCallContext context)
        {
            if (CloudDriveManager.cloudAPIList == null)
            {
                return new FileOperationResult { Success = false, ErrorMessage = "System initializing" };
            }
            var result = await CloudDriveManager.cloudAPIList.Login(request.UserName, request.Password);
            
            return new FileOperationResult
            {
                Success = result.success,
                ErrorMessage = result.errMsg.error_description
            };
        }

        /// <summary>
        /// Anonymous, like Login, so a new account can be made without a token.
        /// </summary>
        [AllowAnonymous]
        public override async Task<FileOperationResult?> Register(UserLoginRequest request, ServerCallContext context)
        {
            if (CloudDriveManager.cloudAPIList == null)
            {
                return new FileOperationResult { Success = false, ErrorMessage = "System initializing" };
            }
            // The user name is passed as both the first and third arguments, with an empty string
            // last.
            var r = await CloudDriveManager.cloudAPIList.Register(request.UserName, request.Password, request.UserName, "");
            // A return code of 0 is success and -1 means "User exists"; any other code is reported
            // as "Network error".
            return new FileOperationResult
            {
                Success = r == 0,
                ErrorMessage = r == 0 ? "" : (r == -1 ? "User exists" : "Network error")
            };
        }

        /// <summary>
        /// Compares the given password with the one held by cloudAPIList and returns only whether
        /// they are equal.
        /// </summary>
        public override async Task<ValidatePasswordResult?> ValidatePassword(ValidatePasswordRequest request, ServerCallContext context)
        {
            return await Task.FromResult(new ValidatePasswordResult {IsValid = request.Password == CloudDriveManager.cloudAPIList.Password});
        }

        /// <summary>
        /// Returns CPU and memory use from SystemTools and the uptime in seconds from Vars.APIList.
        /// </summary>
        public override async Task<RunInfo?> GetRunningInfo(Empty request, ServerCallContext context)
        {
            return new RunInfo
            {
                CpuUsage = await SystemTools.GetCPUUsage(),
                MemUsage = SystemTools.PhysicalMemoryUsed,
                Uptime = Vars.APIList.UpTime.TotalSeconds
            };
        }
        /// <summary>
        /// Returns product, CloudAPI, OS and runtime version text, building it only when
        /// productVersion is still empty.
        /// </summary>
        public override async Task<RuntimeInfo> GetRuntimeInfo(Empty request, ServerCallContext context)
        {
            // All four cached fields are filled together, so testing one of them is enough to know
            // whether the others are set.
            if (string.IsNullOrEmpty(productVersion))
            {
                string cloudAPIVersionFileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudAPI.dll");

                Assembly asm = Assembly.GetExecutingAssembly();
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(asm.Location);
                Version? version = asm.GetName().Version;
                // The build stamp counts days from 2000-01-01 in Build and half-seconds since
                // midnight in Revision. A Revision of 21600 adds 43200 seconds, so the time shown
                // is 12:00:00 on that day.
                DateTime buildDate = new DateTime(2000, 1, 1).AddDays(version.Build).AddSeconds(version.Revision * 2);
                productVersion = versionInfo.ProductVersion + " (Build " + buildDate.ToString("yyyy-MM-dd HH:mm:ss") + ")";

                versionInfo = FileVersionInfo.GetVersionInfo(cloudAPIVersionFileName);
                // CloudAPI.dll is looked for in the application base directory and loaded only to
                // read its assembly version; its date is worked out in the same way as the
                // product's.
                Version cloudAPIversion = Assembly.LoadFrom(cloudAPIVersionFileName).GetName().Version;
                buildDate = new DateTime(2000, 1, 1).AddDays(cloudAPIversion.Build).AddSeconds(cloudAPIversion.Revision * 2);
                cloudAPIVersion = versionInfo.ProductVersion + " (Build " + buildDate.ToString("yyyy-MM-dd HH:mm:ss") + ")";

                osInfo = SystemTools.OSInfo();
                runtimeVersion = SystemTools.RuntimeVersion();
            }
            return await Task.FromResult(new RuntimeInfo
            {
                ProductName = Vars.ProductName,
                ProductVersion = productVersion,
                CloudAPIVersion = cloudAPIVersion,
                OsInfo = osInfo,
                RuntimeVersion = runtimeVersion
            });
        }

        /// <summary>
        /// Every lookup starts from the single root in cloudAPIList, so paths given to this class
        /// are full tree paths, and this needs cloudAPIList to be set.
        /// </summary>
        private async Task<FileTreeItem?> GetFileTreeItemByPath(string path)
        {
            return await CloudDriveManager.cloudAPIList.Root.FindFileByPath(path);
        }

        /// <summary>
        /// Converts a tree item into the CloudDriveFile message, deriving its links and capability
        /// flags from the item's type and extension.
        /// </summary>
        private CloudDriveFile? GetCloudDriveFileFromFileTreeItem(FileTreeItem? sf, ServerCallContext context)
        {
            // The HTTP context is fetched before the null check because the links below are built
            // from this request's scheme and host.
            HttpContext httpContext = context.GetHttpContext();
            if (sf == null)
            {
                return null;
            }
            // Path.GetExtension keeps the leading dot, as in ".jpg", and an empty string means no
            // extension; this value is what the image and archive extension lists are checked
            // against.
            string fileExt = Path.GetExtension(sf.DisplayName);
            // Each link puts the whole escaped path in one segment: Uri.EscapeDataString turns "/a
            // b.jpg" into "%2Fa%20b.jpg", slashes included. PreviewUrl is the item's own URL when
            // the thumbnail can be fetched directly, a redirectthumbnail link for image
            // extensions, and empty otherwise. Because && binds tighter than ||, CanSearch means a
            // CloudDirectory whose service allows search, or any search result. FileType is cast
            // by numeric value between the two enums.
            return new CloudDriveFile()
            {
                Name = sf.DisplayName,
                FullPathName = sf.FullPathDisplayName,
                CreateTime = ConvertToTimeStamp(sf.CreateTime),
                AccessTime = ConvertToTimeStamp(sf.AccessTime),
                WriteTime = ConvertToTimeStamp(sf.WriteTime),
                FileType = (CloudDriveFile.Types.FileType)sf.FileType,
                ThumbnailUrl = sf.ThumbnailURL ?? "",
                PreviewUrl = sf.CanDirectAccessThumbnailURL ? sf.PreviewURL ?? "" : 
                    (MimeTypeMap.ImageExtensions.Contains(fileExt) ? $"{httpContext.Request.Scheme}://{context.Host}/redirectthumbnail/Preview/{Uri.EscapeDataString(sf.FullPathDisplayName)}" : ""),
                DownloadFileUrl = $"{httpContext.Request.Scheme}://{context.Host}/static/{httpContext.Request.Scheme}/{context.Host}/False/{Uri.EscapeDataString(sf.FullPathDisplayName)}",
                PreviewFileUrl = $"{httpContext.Request.Scheme}://{context.Host}/static/{httpContext.Request.Scheme}/{context.Host}/True/{Uri.EscapeDataString(sf.FullPathDisplayName)}",
                PlayListUrl = $"{httpContext.Request.Scheme}://{context.Host}/static/{httpContext.Request.Scheme}/{context.Host}/False/{Uri.EscapeDataString(sf.FullPathDisplayName)}{CloudDriveService.Data.StaticPageData.PlayListSuffix}",
                MpvplayUrl = $"mpvplay://{httpContext.Request.Scheme}://{context.Host}/static/{httpContext.Request.Scheme}/{context.Host}/False/{Uri.EscapeDataString(sf.FullPathDisplayName)}{CloudDriveService.Data.StaticPageData.MpvPlayListSuffix}",
                OriginalPath = "",
                Size = sf.Size,
                CloudAPI = (!sf.GetType().IsAssignableTo(typeof(CloudItem))) ? null : 
                    new CloudDriveSrv.Protos.CloudAPI { Name = ((CloudItem)sf).CloudAPI.Name, UserName = ((CloudItem)sf).CloudAPI.UserName },
                IsDirectory = sf.FileType == FileType.Directory,
                IsRoot = sf == CloudDriveManager.cloudAPIList.Root,
                IsCloudDirectory = sf.GetType().IsAssignableTo(typeof(CloudDirectory)),
                IsCloudRoot = sf.GetType().IsAssignableTo(typeof(CloudRootDirectory)),
                IsCloudFile = sf.GetType().IsAssignableTo(typeof(CloudFile)),
                IsSearchResult = sf.IsSearchResult,
                CanMount = !sf.IsDirectory && (Vars.CompressedFileExts.Contains(fileExt) || Vars.VFSFileExts.Contains(fileExt)),
                CanUnmount = (sf.GetType().IsAssignableTo(typeof(ArchiveFileTree)) || sf.MountedFolder != null),
                CanDirectAccessThumbnailURL = sf.CanDirectAccessThumbnailURL,
                CanSearch = sf.GetType().IsAssignableTo(typeof(CloudDirectory)) && ((CloudDirectory)sf).CloudAPI.SearchEnabled|| sf.IsSearchResult,
                CanOfflineDownload = sf.GetType().IsAssignableTo(typeof(CloudDirectory)) && ((CloudDirectory)sf).CloudAPI.SupportOfflineFileDownload,
                HasDetailProperties = sf.HasDetailProperties
            };

        }

        /// <summary>
        /// SpecifyKind only relabels the value as UTC without shifting it, so a local time passes
        /// through as if it were already UTC, and an unspecified kind does too.
        /// </summary>
        private Timestamp ConvertToTimeStamp(DateTime time)
        {
            return Google.Protobuf.WellKnownTypes.Timestamp.FromDateTime(DateTime.SpecifyKind(time, DateTimeKind.Utc));
        }
    }
}
