@echo off
rem Pre-setup step of the installer, in its plainest working form: nothing to prepare, so it succeeds.
exit /b 0
