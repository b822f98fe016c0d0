/*
 * Serves role records over HTTP under api/Role to authenticated callers, using the "AllowOrigin"
 * CORS policy. Each action passes its query or body values straight to RoleService and returns the
 * service's result with a 200 status. The only checks made here are for a missing body on create
 * and for the route id matching the body id on update.
 */
using AutoMapper;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using IHostingEnvironment = Microsoft.AspNetCore.Hosting.IHostingEnvironment;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/Role")]
    [Authorize]
    [ApiController]
    public class RoleController : ControllerBase
    {
        private readonly RoleService _roleService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;

        public RoleController(RoleService roleService, IHostingEnvironment environment, IMapper mapper)
        {
            this._roleService = roleService;
            this._environment = environment;
            this._mapper = mapper;
        }

        [HttpGet]
        public IActionResult Get()
        {
            var resRole = _roleService.GetAllRole();
            return Ok(resRole);
        }


        [Route("ById")]
        [HttpGet]

        public IActionResult GetByID(string id)
        {
            var resRole = _roleService.GetRoleByID(id);
            return Ok(resRole);
        }


        

        /// <summary>
        /// Both id and roleName come from the query string, and the service's answer is returned
        /// unchanged.
        /// </summary>
        [Route("CheckRole")]
        [HttpGet]
        public IActionResult CheckRoleName(string id,string roleName)
        {
            var results = _roleService.CheckRoleName(id, roleName);
            return Ok(results);
        }


        [Route("Create")]
        [HttpPost]
        public IActionResult Post(RoleDto objRole)
        {
            // When no body is bound, the action answers 404 rather than 400.
            if (objRole != null)
            {
                    var userData = _roleService.CreateRole(objRole);
                    return Ok(userData);
            }
            return NotFound();


        }


        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id,RoleDto objRole)
        {
            Role objuser = new Role();
            // The update runs only when the query id is non-empty and equals the body's _id. For
            // example, id "a" with _id "b" skips the service and returns a blank Role with 200.
            if (id == objRole._id && !string.IsNullOrEmpty(id))
            {
                var objmasterUser = _roleService.UpdateRole(objRole);
                    // If the service returns null, the blank Role from the start of the method is
                    // returned instead.
                    if (objmasterUser != null)
                    {
                        objuser = objmasterUser;
                    }

            }
            else
            {
                objuser = new Role();
            }
            return Ok(objuser);
        }


        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // Whatever the service returns is sent with 200, even when nothing was deleted.
            var result = _roleService.DeleteRole(id);
            return Ok(result);
        }

    }
}
