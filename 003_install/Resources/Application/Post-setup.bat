@echo off
rem Post-setup step of the installer, in its plainest working form: nothing to finish, so it succeeds.
exit /b 0
